/*
 * Drives one player's info panel in a match: name, guild or club line, rank bar, title and match
 * effect. InitializeUI must run first, because it resolves child nodes through RootTransformCache,
 * builds the VS title once and finds any existing effect. It then calls Reset, which needs the
 * rank bar. Whether txt_Guild is assigned switches the layout: with it, score and guild go to the
 * guild text and the txt_Score paths return early. SetMatchEffectSource must be called before
 * SetMatchEffect if no effect node exists yet, or no effect can be created.
 */
using QUAMEDOR;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utility.Other;
using Utility.Singleton;

namespace Utility
{
	public class MatchPlayerInfoActor : MonoBehaviour
	{
		private Text txt_name;
		private Text txt_name_back;
		private Text txt_score;
		private Image img_Info_rank_bar;
		private GameObject img_badge_box;

		public Sprite sprite_defaultCharacter;
		public Sprite sprite_defaultRank;
		public Sprite sprite_defaultScore;
		public Sprite sprite_unknownBadge;

		public Text txt_Guild;
		private GameObject img_Info_guild_bar;
		/// <summary>
		/// Shown by Reset until real data arrives. GuildNone replaces an empty or null guild name.
		/// </summary>
		private const string GuildPlaceholder = "??????";
		private const string GuildNone = "-";
		private MatchTitle txt_title;
		private SkeletonGraphic spine_matchEffect;
		private SkeletonGraphic matchEffectSource;

		/// <summary>
		/// Passed to every Utilities.Select lookup in this class.
		/// </summary>
		protected readonly Dictionary<string, GameObject> RootTransformCache = new Dictionary<string, GameObject>();

		public void InitializeUI()
		{
			img_badge_box = Utilities.Select(RootTransformCache, transform, "img_badge_box");
			txt_name = Utilities.Select(RootTransformCache, transform, "txt_name").GetComponent<Text>();
			txt_name_back = Utilities.Select(RootTransformCache, transform, "txt_name_back").GetComponent<Text>();
			img_Info_rank_bar = Utilities.Select(RootTransformCache, transform, "img_Info_rank_bar").GetComponent<Image>();

			if (null != txt_Guild)
			{
				img_Info_guild_bar = Utilities.Select(RootTransformCache, transform, "img_Info_guild_bar");
			}

			// Keeps a second InitializeUI call from replacing the title that was already built.
			if (null == txt_title)
			{
				// With a guild line, the badge goes under the guild text with the VS gap;
				// otherwise it goes directly under the name.
				txt_title = MatchCosmeticView.EnsureVsTitle(txt_name, null != txt_Guild ? txt_Guild.rectTransform : null);
			}

			spine_matchEffect = MatchCosmeticView.FindMatchEffect(transform);

			// Reset reads img_Info_rank_bar without a null check, so the lookups above must come
			// first.
			Reset();
		}

		public void SetMatchEffectSource(SkeletonGraphic source)
		{
			matchEffectSource = source;
		}

		public void SetTitle(int titleID)
		{
			txt_title?.Set(titleID);
		}

		public void SetMatchEffect(int effectID)
		{
			MatchCosmeticView.SetMatchEffect(ref spine_matchEffect, transform, matchEffectSource, effectID);
		}

		public void SetScore(int score)
		{
			// A score is written only in tournament-normal games, and only in the layout without a
			// guild text, where txt_Score holds it.
			if(Singleton<CacheData>.Inst.GetCardGameType() == (int)ECardGameType.EGT_TOURNAMENT_NORMAL)
			{
				if(null != txt_Guild)
				{
					return;
				}

				// This lookup has no null-conditional, unlike the one in SetClubName.
				txt_score = Utilities.Select(RootTransformCache, transform, "txt_Score").GetComponent<Text>();
				txt_score.text = ScoreFormatter.Format(score);
			}
		}

		public void SetClubName(string clubName)
		{
			if(null != txt_Guild)
			{
				return;
			}

			if(null == txt_score)
			{
				// Shares the txt_score field with SetScore, so whichever runs first resolves it.
				txt_score = Utilities.Select(RootTransformCache, transform, "txt_Score")?.GetComponent<Text>();
			}

			if(null == txt_score)
			{
				return;
			}

			var availableWidth = txt_score.rectTransform.rect.width;
			// A null or empty name, or a zero-width label, is written raw (null becomes empty).
			// Otherwise the name is ellipsized to fit the label's current width.
			txt_score.text = string.IsNullOrEmpty(clubName) || availableWidth <= 0f ? (clubName ?? string.Empty)
				: LegacyTextSingleLine.Ellipsize(txt_score, clubName, availableWidth);
		}

		public void SetMode()
		{

		}

		public void SetNickName(string nickName)
		{
			// The front and back name labels always receive the same text and size.
			LegacyTextSingleLine.Set(txt_name, nickName, NickNameFontSize);
			LegacyTextSingleLine.Set(txt_name_back, nickName, NickNameFontSize);
		}

		public void SetGuildVisible(bool visible)
		{
			if(null == txt_Guild)
			{
				return;
			}

			txt_Guild.gameObject.SetActive(visible);
			if(null != img_Info_guild_bar)
			{
				img_Info_guild_bar.SetActive(visible);
			}
		}

		public void SetGuildScore(int score)
		{
			if(null == txt_Guild)
			{
				return;
			}

			txt_Guild.text = ScoreFormatter.Format(score);
		}

		public void SetGuild(string guildName)
		{
			if(null == txt_Guild)
			{
				return;
			}

			if(string.IsNullOrEmpty(guildName))
			{
				// An empty or null guild name shows GuildNone instead of blank text.
				txt_Guild.text = GuildNone;
				return;
			}

			var availableWidth = txt_Guild.rectTransform.rect.width;
			txt_Guild.text = LegacyTextSingleLine.Ellipsize(txt_Guild, guildName, availableWidth);
		}

		public void SetRank(Sprite sprite)
		{
			// A null sprite leaves the current rank image unchanged, unlike SetClubBadge, which
			// falls back to the unknown badge.
			if (null != img_Info_rank_bar && null != sprite)
			{
				img_Info_rank_bar.sprite = sprite;
				img_Info_rank_bar.color = Color.white;
				img_Info_rank_bar.preserveAspect = false;
			}
		}

		public void SetClubBadge(Sprite sprite)
		{
			if (null == sprite) sprite = sprite_unknownBadge;
			if (null == img_Info_rank_bar || null == sprite) return;
			img_Info_rank_bar.sprite = sprite;
			img_Info_rank_bar.color = Color.white;
			// Badges keep their aspect ratio, while rank and default sprites stretch to fill the
			// bar.
			img_Info_rank_bar.preserveAspect = true;
		}

		public void SetRankBarVisible(bool visible)
		{
			if(null != img_Info_rank_bar)
			{
				img_Info_rank_bar.gameObject.SetActive(visible);
			}
		}

		public void SetCharacter(Sprite sprite)
		{

		}

		public void Reset()
		{
			img_Info_rank_bar.gameObject.SetActive(true);

			// Game types not listed keep whatever sprite the bar already has.
			switch (Singleton<CacheData>.Inst.GetCardGameType())
			{
			case (int)ECardGameType.EGT_ORIGINAL:
				img_Info_rank_bar.sprite = sprite_defaultScore;
				// The default sprites fill the bar like rank sprites, also after a club badge.
				img_Info_rank_bar.preserveAspect = false;
				break;
			case (int)ECardGameType.EGT_NORMAL:
			case (int)ECardGameType.EGT_TOURNAMENT_NORMAL:
				img_Info_rank_bar.sprite = sprite_defaultRank;
				img_Info_rank_bar.preserveAspect = false;
				break;
			}

			SetNickName("? ? ? ? ?");

			if(null != txt_Guild)
			{
				txt_Guild.text = GuildPlaceholder;
			}
			// Re-shows the guild line and its bar in case an earlier SetGuildVisible(false) hid
			// them.
			SetGuildVisible(true);
			MatchCosmeticView.Clear(txt_title, spine_matchEffect);
		}

		public const int NickNameFontSize = 28;
	}
}
