/*
 * Drives one character's battle HUD from game, tutorial and character events: the HP, shield,
 * temporary shield and power bars, the floating damage words and a running total-damage readout.
 * TableHit picks out the packet entries about this Account. SetPlayer queues them into _playerHits
 * and records totals and vibration, and Play hands one queued player at a time to the
 * EnergyBarTweenPlayer module. That module calls OnStart for each hit, which goes through Show to
 * ShowDamage or ShowIncrease, and OnTotalComplete, which advances _playerHitIndex and calls Play
 * again until the queue runs out and Reset runs. The vibration buffer and cooldown timestamps are
 * static, so every instance shares them.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using QUAMEDOR;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Other;
using Utility.Singleton;

namespace GameCharacter
{
    /// <summary>
    /// Derived classes can override the GameEvent and GameCharacterEvent handlers and TableInit and
    /// TableHit. The account fields below decide which packet entries belong to this character.
    /// </summary>
    public class CanvasCharacter : BaseUIController, Utility.Event.IEventListener<GameCharacterEvent>,
        Utility.Event.IEventListener<GameEvent>, Utility.Event.IEventListener<BaseTutorialEvent>,
        Utility.Event.IEventListener<TutorialSimulationEvent>
    {
        /// <summary>
        /// Account of the character this canvas shows, and every packet entry is matched against
        /// it. It starts empty, so nothing matches until it is set.
        /// </summary>
        protected string Account = "";
        
        /// <summary>
        /// Releaser account that, together with Damage mode, selects the SetPlayer branch that also
        /// triggers hit vibration.
        /// </summary>
        protected string ReleaseAccountDamage = "";

        /// <summary>
        /// Releaser account accepted for Increase and TmpShield entries in SetPlayer and
        /// CheckDataAboutMySelf.
        /// </summary>
        protected string ReleaseAccountIncrease = "";
        
        /// <summary>
        /// Hit results of the player now playing in Damage mode. Play rebuilds it for each queued
        /// player, and it is indexed by the hit index OnStart passes.
        /// </summary>
        private List<HitResult> _playerDamageHitResult = new List<HitResult>();
        
        /// <summary>
        /// Parallel to _playerDamageHitResult: entry i holds the HitStatus for hit i, so both lists
        /// must grow together.
        /// </summary>
        private List<int> _playerDamageHitStatus = new List<int>();

        /// <summary>
        /// Hit results for Increase and TmpShield mode, filled by Play and read by ShowIncrease.
        /// </summary>
        private List<HitResult> _playerIncreaseHitResult = new List<HitResult>();

        /// <summary>
        /// Queue of players to animate, in the order SetPlayer accepted them; _playerHitIndex
        /// points at the one playing.
        /// </summary>
        private List<Player> _playerHits = new List<Player>();
        
        /// <summary>
        /// Pending floating word records keyed by queue index and hit index; Show removes the
        /// record for the hit it displays.
        /// </summary>
        private List<FloatingWordInfo> _floatingWordInfos = new List<FloatingWordInfo>();

        /// <summary>
        /// Character holding the bar, shield, info and tween modules this class drives.
        /// </summary>
        public Character CharacterPlayer;

        /// <summary>
        /// Looked up by child name in InitializeUI, so any value assigned in the Inspector is
        /// overwritten.
        /// </summary>
        public Character CharacterFloatingWord;

        /// <summary>
        /// Optional total damage display; each use here is null-checked.
        /// </summary>
        public Character CharacterTotalDamage;

        /// <summary>
        /// Skill ID of the TmpShield entry being played, and zero for other modes; ShowIncrease
        /// passes it to SetTextColor.
        /// </summary>
        private int _hitSkillID;
        
        /// <summary>
        /// Index into _playerHits of the player being played.
        /// </summary>
        private int _playerHitIndex;

        /// <summary>
        /// Hit index last passed to Show. Together with _playerHitIndex it picks the floating word
        /// records to drop.
        /// </summary>
        private int _hitResultIndex;

        /// <summary>
        /// HitMode of the player being played. Play sets it and Show uses it to choose the display
        /// path.
        /// </summary>
        private string _hitMode = "";

        /// <summary>
        /// Taken from CharacterFloatingWord in InitializeUI; the handlers that use it assume that
        /// has already run.
        /// </summary>
        private FloatingWordCreaterModule floatingWordCreaterModule;

        /// <summary>
        /// Title text under the total damage display, null when the display or its child is
        /// missing.
        /// </summary>
        private Text _txtTotalDamageTitle;

        /// <summary>
        /// Running crit shake on the total damage display, kept so a later hit or a reset can kill
        /// it.
        /// </summary>
        private DG.Tweening.Tween _totalDamageShake;

        // Hit vibration: ultimate skills (rank 4) and crits are big hits and shake the screen,
        // unless a burst of hits arrived within the window; then, like hits on the user, they use a medium impact.
        // Hardware vibration is rate-limited by a cooldown.
        private const float HitVibrationWindow = 1.2f;
        /// <summary>
        /// Number of hits inside the window that counts as a burst; for example, hits at 0.0s, 0.5s
        /// and 1.0s make three.
        /// </summary>
        private const int HitVibrationMultiHitThreshold = 3;
        /// <summary>
        /// Minimum seconds between hardware vibrations. It is also the negative start value of both
        /// timestamps, so a first hit at time zero is not blocked.
        /// </summary>
        private const float HitVibrationHardwareCooldown = 0.5f;
        private const float HitShakeTime = 0.5f;
        private const float HitShakeSizeBig = 20f;
        private const float HitShakeSizeSmall = 10f;
        /// <summary>
        /// Duration and amplitude for createOneShot. Android accepts amplitudes from 1 to 255, so
        /// the big one is the strongest possible.
        /// </summary>
        private const long HitHardwareMsBig = 50L;
        private const int HitHardwareAmplitudeBig = 255;
        private const long HitHardwareMsSmall = 30L;
        private const int HitHardwareAmplitudeSmall = 80;
        // Timestamps of recent damage hits within the window.
        private static readonly List<float> s_hitVibrationBuffer = new List<float>(16);
        // Time of the last big hardware vibration.
        private static float s_lastBigHardwareTime = -HitVibrationHardwareCooldown;
        // Time of the last hardware vibration of any size.
        private static float s_lastAnyHardwareTime = -HitVibrationHardwareCooldown;

        /// <summary>
        /// Queues a player whose entry concerns this character and records the per-hit side
        /// effects. The branches are tried in order and the first match wins. When
        /// ReleaseAccountDamage equals Account, the second Damage branch catches the entry, so the
        /// third, which adds vibration, is not reached for that releaser. Change entries only
        /// update max HP, at once. Entries that match no branch are ignored.
        /// </summary>
        private void SetPlayer(Player player)
        {
            // Index the player will take in _playerHits, read before Add so the floating word
            // records point at it.
            int i = _playerHits.Count;
            if (player.Account == Account && player.HitMode == "Increase" &&
                player.SkillHit.ReleaseAccount == ReleaseAccountIncrease && player.SkillHit.HitResult.Count > 0)
            {
                _playerHits.Add(player);
                for (int j = 0; j < player.SkillHit.HitResult.Count; j++)
                {
                    HitResult hitResult = player.SkillHit.HitResult[j];
                    // Increase values are After minus Before, so gains are positive; the Damage
                    // branches below subtract the other way round.
                    SetFloatingWord(i, j, player.HitStatus, player.HitMode, hitResult.AffterShield - hitResult.BeforeShield,
                        hitResult.AffterHP - hitResult.BeforeHP, 0);
                }
            }
            else if (player.Account == Account && player.HitMode == "Damage" &&
                     player.SkillHit.ReleaseAccount == Account && player.SkillHit.HitResult.Count > 0)
            {
                _playerHits.Add(player);
                for (int j = 0; j < player.SkillHit.HitResult.Count; j++)
                {
                    HitResult hitResult = player.SkillHit.HitResult[j];
                    SetFloatingWord(i, j, player.HitStatus, player.HitMode, hitResult.BeforeShield - hitResult.AffterShield,
                        hitResult.BeforeHP - hitResult.AffterHP, 0);
                    // TotalTimeArgs[2] serves as the end time by which SetTotalDamage groups hits.
                    SetTotalDamage(hitResult, player.SkillHit.HitIsEnd, player.SkillHit.TotalTimeArgs[2],
                        player.HitStatus);
                }
            }
            else if (player.Account == Account && player.HitMode == "Damage" &&
                     player.SkillHit.ReleaseAccount == ReleaseAccountDamage && player.SkillHit.HitResult.Count > 0)
            {
                _playerHits.Add(player);
                for (int j = 0; j < player.SkillHit.HitResult.Count; j++)
                {
                    HitResult hitResult = player.SkillHit.HitResult[j];
                    SetFloatingWord(i, j, player.HitStatus, player.HitMode, hitResult.BeforeShield - hitResult.AffterShield,
                        hitResult.BeforeHP - hitResult.AffterHP, 0);
                    SetTotalDamage(hitResult, player.SkillHit.HitIsEnd, player.SkillHit.TotalTimeArgs[2],
                        player.HitStatus);
                    // Only this branch vibrates. isUserHit compares this canvas's Account with the
                    // local user's account.
                    SetDamageVibration(hitResult, player.HitStatus, player.SkillHit.SkillID,
                        Account == Singleton<GameData>.Inst.UserPlayerData.Account);
                }
            }
            else if (player.Account == Account && player.HitMode == "TmpShield" &&
                     player.SkillHit.ReleaseAccount == ReleaseAccountIncrease && player.SkillHit.HitResult.Count > 0)
            {
                _playerHits.Add(player);
                for (int j = 0; j < player.SkillHit.HitResult.Count; j++)
                {
                    HitResult hitResult = player.SkillHit.HitResult[j];
                    // Passes end time 0, so all TmpShield hits share one end time in the history.
                    SetTotalDamage(hitResult, player.SkillHit.HitIsEnd, 0, player.HitStatus);
                }
            }
            else if (player.Account == Account && player.HitMode == "Change" &&
                     player.SkillHit.ReleaseAccount == Account && player.SkillHit.HitResult.Count > 0)
            {
                _playerHits.Add(player);
                for (int j = 0; j < player.SkillHit.HitResult.Count; j++)
                {
                    HitResult hitResult = player.SkillHit.HitResult[j];
                    // Max HP changes are applied for each hit right here, not through the tween
                    // sequence.
                    CharacterPlayer.FindModule<EnergyBarBaseManage>()
                        .SetNewMaxHP(hitResult.BeforeMaxHP, hitResult.AffterMaxHP, hitResult.BeforeHP,
                            hitResult.AffterHP);
                }
            }
        }

        /// <summary>
        /// Callback from the tween module at the start of each hit; index is the hit index within
        /// the current player. The hit is shown only when the type passed matches the module's
        /// current Type.
        /// </summary>
        private void OnStart(int index, EnergyBarTweenPlayerType type)
        {
            Log($"OnStart type:{type}  Type: {CharacterPlayer.FindModule<EnergyBarTweenPlayer>().Type}");
            if (CharacterPlayer.FindModule<EnergyBarTweenPlayer>().Type == type)
            {
                Show(index);
            }
        }

        private void OnComplete(int index, EnergyBarTweenPlayerType type)
        {
            _ = CharacterPlayer.FindModule<EnergyBarTweenPlayer>().Type;
        }

        /// <summary>
        /// Called when the tween module finishes a player's hits. Advancing the index and calling
        /// Play chains to the next queued player, or to Reset.
        /// </summary>
        private void OnTotalComplete(EnergyBarTweenPlayerType type)
        {
            _playerHitIndex++;
            Play();
        }

        /// <summary>
        /// Stores the hit index before FloatingWordsRemoveAt, which matches on it. Change mode and
        /// any other mode show nothing.
        /// </summary>
        private void Show(int index = 0)
        {
            Log($"Show:{index} _hitMode:{_hitMode}");
            _hitResultIndex = index;
            FloatingWordsRemoveAt();
            if (_hitMode == "Increase" || _hitMode == "TmpShield")
            {
                ShowIncrease(index);
            }
            else if (_hitMode == "Damage")
            {
                ShowDamage(index);
            }
        }

        /// <summary>
        /// Shows one damage hit. Zero or negative differences are skipped, so a value that rose in
        /// damage mode shows nothing. Example: BeforeHP 100, AffterHP 70, BeforeShield 20,
        /// AffterShield 20 gives one HP word of 30, an HP bar tween and a be-hit event, and no
        /// shield word.
        /// </summary>
        private void ShowDamage(int index)
        {
            // Guards an empty list, but index must still be below Count.
            if (_playerDamageHitResult == null || _playerDamageHitResult.Count == 0) return;
            HitResult hitResult = _playerDamageHitResult[index];
            int status = _playerDamageHitStatus[index];
            float damageHP = hitResult.BeforeHP - hitResult.AffterHP;
            float damageShield = hitResult.BeforeShield - hitResult.AffterShield;
            float damageTmpShield = hitResult.BeforeTmpShield - hitResult.AffterTmpShield;
            Log($"index:{index} damageHP:{damageHP} BeforeHP:{hitResult.BeforeHP} AffterHP:{hitResult.AffterHP}");
            if (damageHP > 0)
            {
                if (Account == Singleton<GameData>.Inst.UserPlayerData.Account)
                {
                    // Flashes only for the local user's own character, and only on HP loss.
                    HitEvent.Trigger(HitEventType.Flashing);
                }
                floatingWordCreaterModule.CloneDamage(damageHP, $"HP", status);
                // The bar gets the raw Before and After values, not the difference.
                CharacterPlayer.FindModule<EnergyBarBaseManage>().DamageHP(hitResult.BeforeHP, hitResult.AffterHP);
                if (Account == Singleton<GameData>.Inst.UserPlayerData.Account)
                {
                    GameCharacterEvent.Trigger(GameCharacterEventType.UserBehit);
                }
                else
                {
                    GameCharacterEvent.Trigger(GameCharacterEventType.PlayerBehit);
                }
            }

            if (damageShield > 0)
            {
                floatingWordCreaterModule.CloneDamage(damageShield, $"Shield", status);
                CharacterPlayer.FindModule<EnergyBarBaseManage>()
                    .DamageShield(hitResult.BeforeShield, hitResult.AffterShield);
                if (Account == Singleton<GameData>.Inst.UserPlayerData.Account)
                {
                    GameCharacterEvent.Trigger(GameCharacterEventType.UserBehit);
                }
                else
                {
                    GameCharacterEvent.Trigger(GameCharacterEventType.PlayerBehit);
                }
            }

            if (damageTmpShield > 0)
            {
                // A temporary shield that goes to -1 shows no word. -1 is the value that skill
                // break and tutorial reset write for the shield.
                if (hitResult.AffterTmpShield >= 0)
                {
                    floatingWordCreaterModule.CloneDamage(damageTmpShield, $"TmpShield", status);
                    if (Account == Singleton<GameData>.Inst.UserPlayerData.Account)
                    {
                        GameCharacterEvent.Trigger(GameCharacterEventType.UserBehit);
                    }
                    else
                    {
                        GameCharacterEvent.Trigger(GameCharacterEventType.PlayerBehit);
                    }
                }
            }

            // The shield label is refreshed on every hit, even when the temporary shield did not
            // change.
            CharacterPlayer.FindModule<TemporaryShieldModule>()
                .TemporaryShield = $"{hitResult.AffterTmpShield}";
            CharacterPlayer.FindModule<TemporaryShieldModule>().Refresh();
        }

        /// <summary>
        /// Mirror of ShowDamage for gains, without be-hit events; increase words always use status
        /// 0.
        /// </summary>
        private void ShowIncrease(int index)
        {
            if (_playerIncreaseHitResult == null || _playerIncreaseHitResult.Count == 0) return;
            HitResult hitResult = _playerIncreaseHitResult[index];
            float increaseHP = hitResult.AffterHP - hitResult.BeforeHP;
            float increaseShield = hitResult.AffterShield - hitResult.BeforeShield;
            float increaseTmpShield = hitResult.AffterTmpShield - hitResult.BeforeTmpShield;
            Log($"ShowIncrease:{index} increaseHP:{increaseHP}");
            if (increaseHP > 0)
            {
                floatingWordCreaterModule.CloneIncrease(increaseHP, $"HP", 0);
                CharacterPlayer.FindModule<EnergyBarBaseManage>().IncreaseHP(hitResult.BeforeHP, hitResult.AffterHP);
            }

            if (increaseShield > 0)
            {
                floatingWordCreaterModule.CloneIncrease(increaseShield, $"Shield", 0);
                CharacterPlayer.FindModule<EnergyBarBaseManage>()
                    .IncreaseShield(hitResult.BeforeShield, hitResult.AffterShield);
            }

            if (increaseTmpShield > 0)
            {
                // The word appears only when the shield existed before, not at -1. The colour
                // below is set even when the shield starts from -1: going from -1 to 50 gives an
                // increase of 51, recolours the label and shows no word.
                if (hitResult.BeforeTmpShield >= 0)
                {
                    floatingWordCreaterModule.CloneIncrease(increaseTmpShield, $"TmpShield", 0);
                }
            }

            if (increaseTmpShield > 0)
            {
                if (hitResult.BeforeTmpShield >= -1)
                {
                    // _hitSkillID is non-zero only in TmpShield mode.
                    CharacterPlayer.FindModule<TemporaryShieldModule>().SetTextColor(_hitSkillID);
                }
            }

            CharacterPlayer.FindModule<TemporaryShieldModule>()
                .TemporaryShield = $"{hitResult.AffterTmpShield}";
            CharacterPlayer.FindModule<TemporaryShieldModule>().Refresh();
        }

        /// <summary>
        /// Loads the player at _playerHitIndex into the per-mode lists and starts the tween module,
        /// or resets once the index runs past the queue. Fresh lists each time drop the previous
        /// player's hits. Change mode fills no list, and Show displays nothing for it.
        /// </summary>
        private void Play()
        {
            Log($"Play Count:{_playerHits.Count}  _playerHitIndex:{_playerHitIndex}");
            if (_playerHits.Count > 0 && _playerHitIndex < _playerHits.Count)
            {
                Player player = _playerHits[_playerHitIndex];
                if (player.SkillHit.HitResult.Count > 0)
                {
                    _hitMode = player.HitMode;
                    _playerIncreaseHitResult = new List<HitResult>();
                    _playerDamageHitResult = new List<HitResult>();
                    _playerDamageHitStatus = new List<int>();
                    _hitSkillID = 0;
                    // The lists are filled before Play below, so the OnStart callbacks find them
                    // ready.
                    CharacterPlayer.FindModule<EnergyBarTweenPlayer>()
                        .SetPlay(player.SkillHit.TimeArgs[0], player.SkillHit.HitResult.Count);
                    if (_hitMode == "Increase")
                    {
                        foreach (HitResult hitResult in player.SkillHit.HitResult)
                        {
                            _playerIncreaseHitResult.Add(hitResult);
                        }
                    }
                    else if (_hitMode == "Damage")
                    {
                        foreach (var hitResult in player.SkillHit.HitResult)
                        {
                            _playerDamageHitResult.Add(hitResult);
                            _playerDamageHitStatus.Add(player.HitStatus);
                        }
                    }
                    else if (_hitMode == "TmpShield")
                    {
                        _hitSkillID = player.SkillHit.SkillID;
                        foreach (HitResult hitResult in player.SkillHit.HitResult)
                        {
                            _playerIncreaseHitResult.Add(hitResult);
                        }
                    }
                }


                CharacterPlayer.FindModule<EnergyBarTweenPlayer>().Play();
            }
            else
            {
                // Reset empties the queue and sets the index to 0, so the next TableHit starts
                // from the first entry.
                Reset();
            }
        }

        /// <summary>
        /// Uses the same five conditions as SetPlayer, so it is true exactly when SetPlayer would
        /// queue at least one of the players. It stops at the first match.
        /// </summary>
        private bool CheckDataAboutMySelf(List<Player> players)
        {
            bool isMyself = false;
            for (int i = 0; i < players.Count; i++)
            {
                Player player = players[i];
                if (player.Account == Account && player.HitMode == "Increase" &&
                    player.SkillHit.ReleaseAccount == ReleaseAccountIncrease && player.SkillHit.HitResult.Count > 0)
                {
                    isMyself = true;
                    break;
                }
                else if (player.Account == Account && player.HitMode == "Damage" &&
                         player.SkillHit.ReleaseAccount == Account && player.SkillHit.HitResult.Count > 0)
                {
                    isMyself = true;
                    break;
                }
                else if (player.Account == Account && player.HitMode == "Damage" &&
                         player.SkillHit.ReleaseAccount == ReleaseAccountDamage && player.SkillHit.HitResult.Count > 0)
                {
                    isMyself = true;
                    break;
                }
                else if (player.Account == Account && player.HitMode == "TmpShield" &&
                         player.SkillHit.ReleaseAccount == ReleaseAccountIncrease && player.SkillHit.HitResult.Count > 0)
                {
                    isMyself = true;
                    break;
                }
                else if (player.Account == Account && player.HitMode == "Change" &&
                         player.SkillHit.ReleaseAccount == Account && player.SkillHit.HitResult.Count > 0)
                {
                    isMyself = true;
                    break;
                }
            }

            return isMyself;
        }

        /// <summary>
        /// True while the tween module's sequence is active and playing. An empty queue counts as
        /// not playing, without checking the sequence.
        /// </summary>
        private bool IsHitSequencePlaying()
        {
            if (_playerHits == null || _playerHits.Count == 0) return false;
            Sequence sequence = CharacterPlayer.FindModule<EnergyBarTweenPlayer>().Sequence;
            return sequence != null && sequence.IsActive() && sequence.IsPlaying();
        }

        /// <summary>
        /// Tutorial hooks. Self picks the local user's or the enemy's account, and
        /// ResetTemporaryShield acts only if that account is this canvas's.
        /// </summary>
        public void OnEventTrigger(TutorialSimulationEvent events)
        {
            switch (events.Type)
            {
                case TutorialSimulationEventType.ResetTmpShield:
                    if (events.Self)
                    {
                        ResetTemporaryShield(Singleton<GameData>.Inst.UserPlayerData.Account);
                    }
                    else
                    {
                        ResetTemporaryShield(Singleton<GameData>.Inst.EnemyPlayerData.Account);
                    }

                    break;
                case TutorialSimulationEventType.HideUI:
                        HideCanvas();
                    break;
                case TutorialSimulationEventType.ShowUI:
                        ShowCanvas();
                    break;
            }
        }

        /// <summary>
        /// Empty here. The subscription still delivers these events, so derived classes can
        /// override it.
        /// </summary>
        public virtual void OnEventTrigger(GameCharacterEvent events)
        {

        }

        /// <summary>
        /// Toggles the power bar flashing only for the tutorial event addressed to this Account.
        /// </summary>
        public void OnEventTrigger(BaseTutorialEvent events)
        {
            if (events.Type == BaseTutorialType.BattleTutorialSkillEnergyBarFlashing && events.Account == Account)
            {
                CharacterPlayer.FindModule<EnergyBarPowerManage>().SetSkillEnergy(events.IsFlashing);
            }
        }

        /// <summary>
        /// Derived classes can override this to handle more cases.
        /// </summary>
        public virtual void OnEventTrigger(GameEvent events)
        {
            switch (events.Type)
            {
                case GameEventType.TableInit:
                    TableInit(events.TableInit);
                    break;
                case GameEventType.TableHit:
                    TableHit(events.TableHit);
                    break;
                case GameEventType.UserReset:
                    // Clears the hit queue, the total damage and the floating words before
                    // UserReset reapplies the table, so hits queued before the reset are not
                    // played over the restored values.
                    Reset();
                    ForceRecycleTotalDamage();
                    if (floatingWordCreaterModule != null)
                    {
                        floatingWordCreaterModule.Reset();
                    }

                    UserReset(events.UserResetInfo);
                    break;
                case GameEventType.TableSkillRelease:
                    TableSkillRelease(events.TableSkillRelease);
                    break;
                case GameEventType.TableSkillBreak:
                    TableSkillBreak(events.TableSkillBreak);
                    break;
                case GameEventType.TableAddPower:
                    TableAddPower(events.TableAddPower);
                    break;
            }
        }

        /// <summary>
        /// Clears the total damage, floating words and all bar modules. With a table result it then
        /// marks this character dead when TableResultComment reports zero HP.
        /// </summary>
        public void ResetModule(TableResult tableResult = null)
        {
            ForceRecycleTotalDamage();
            if (floatingWordCreaterModule != null)
            {
                floatingWordCreaterModule.Reset();
            }

            CharacterPlayer.FindModule<TemporaryShieldModule>().Reset();
            CharacterPlayer.FindModule<EnergyBarBaseManage>().Reset();
            CharacterPlayer.FindModule<EnergyBarPowerManage>().Reset();
            if (tableResult?.Players != null)
            {
                foreach (Player player in tableResult.Players)
                {
                    // Only this character's entry is checked; other players are skipped.
                    if (player.Account == Account && TableResultComment.IsHpZeroDead(tableResult, player))
                    {
                        CharacterPlayer.FindModule<EnergyBarBaseManage>().SetDeadDisplay(player);
                        CharacterPlayer.FindModule<EnergyBarBaseManage>().Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Appends one record without deduplicating. Two calls with the same indices leave two
        /// records, and FloatingWordsRemoveAt removes both.
        /// </summary>
        private void SetFloatingWord(int playerHitIndex = 0, int hitResultIndex = 0, int hitStatus = 0,
            string hitMode = "", float shield = 0, float hp = 0, float tmpShield = 0)
        {
            FloatingWordInfo floatingWordInfo = new FloatingWordInfo();
            floatingWordInfo.PlayerHitIndex = playerHitIndex;
            floatingWordInfo.HitResultIndex = hitResultIndex;
            floatingWordInfo.HitStatus = hitStatus;
            floatingWordInfo.HitMode = hitMode;
            floatingWordInfo.Shield = shield;
            floatingWordInfo.HP = hp;
            floatingWordInfo.TmpShield = tmpShield;
            _floatingWordInfos.Add(floatingWordInfo);
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries that are yet to be checked.
        /// </summary>
        private void FloatingWordsRemoveAt()
        {
            for (int i = _floatingWordInfos.Count - 1; i >= 0; i--)
            {
                FloatingWordInfo floatingWordInfo = _floatingWordInfos[i];
                if (floatingWordInfo.PlayerHitIndex == _playerHitIndex && floatingWordInfo.HitResultIndex == _hitResultIndex)
                {
                    _floatingWordInfos.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Chooses a vibration level for the hit: heavy means a crit or a skill whose table rank is
        /// 4. Heavy hits shake unless the shared window holds a burst, and light hits vibrate only
        /// on the local user. Example: a crit at t=1.0 after hits at 0.3 and 0.6 finds three
        /// timestamps, so it drops to MediumImpact with the small shake size.
        /// </summary>
        private void SetDamageVibration(HitResult hitResult = null, int hitStatus = -1, int skillID = -1, bool isUserHit = false)
        {
            float damageHP = hitResult.BeforeHP - hitResult.AffterHP;
            float damageShield = hitResult.BeforeShield - hitResult.AffterShield;
            if (damageHP <= 0)
            {
                damageHP = 0;
            }

            if (damageShield <= 0)
            {
                damageShield = 0;
            }

            // Only HP and shield loss count, so a hit that only drains the temporary shield
            // returns here without recording a timestamp.
            if (Mathf.Approximately(damageHP + damageShield, 0))
            {
                return;
            }

            // Big hit: skill rank 4 (ultimate/skill4, includes multi-hit skills) or Crit
            bool isUltimate = false;
            if (skillID != -1)
            {
                // A skill missing from the table counts as not ultimate.
                SkillClass skillClass = Singleton<SkillTable>.Inst.FindDataByID(skillID);
                isUltimate = skillClass != null && skillClass.SKILL_RANK == 4;
            }

            bool isHeavyHit = hitStatus == (int)HitStatus.Crit || isUltimate;

            // Sliding count of the damage hits received within the window
            float now = Time.time;
            s_hitVibrationBuffer.RemoveAll(t => t < now - HitVibrationWindow);
            // Every damaging hit is recorded, even one that ends up with no vibration, so it still
            // counts toward a later burst.
            s_hitVibrationBuffer.Add(now);
            bool multiHitBurst = s_hitVibrationBuffer.Count >= HitVibrationMultiHitThreshold;

            VibrationLevel level;
            if (isHeavyHit)
            {
                level = multiHitBurst ? VibrationLevel.MediumImpact : VibrationLevel.Shake;
            }
            else
            {
                level = isUserHit ? VibrationLevel.MediumImpact : VibrationLevel.None;
            }

            if (level == VibrationLevel.None)
            {
                return;
            }

            // Checked after the buffer update, so hits still count toward a burst while vibration
            // is turned off in LocalConfig.
            if (!Singleton<LocalConfig>.Inst.GetData().Vibration)
            {
                return;
            }

            // Screen shake, larger for big hits.
            bool isBig = level == VibrationLevel.Shake;
            // Screen shake for HitShakeTime seconds, with the big or small size.
            VibrationEvent.Trigger(VibrationEventType.Flash, HitShakeTime,
                isBig ? HitShakeSizeBig : HitShakeSizeSmall);

            // Hardware vibration behind a cooldown
            DoHitHardwareVibration(isBig);
        }

        /// <summary>
        /// Big hits check only the big timestamp and small hits the any-size timestamp, and both
        /// update the any-size one. So a small hit within 0.5s after a big one is dropped, while a
        /// big hit after a small one still fires. Example: big at 2.0 fires, small at 2.3 is
        /// blocked, big at 2.4 is blocked, big at 2.6 fires.
        /// </summary>
        private static void DoHitHardwareVibration(bool isBig)
        {
            float now = Time.time;
            if (isBig)
            {
                if (now - s_lastBigHardwareTime < HitVibrationHardwareCooldown)
                {
                    return;
                }

                s_lastBigHardwareTime = now;
            }
            else if (now - s_lastAnyHardwareTime < HitVibrationHardwareCooldown)
            {
                return;
            }
            s_lastAnyHardwareTime = now;

            // When VibrationTool has no vibrator, no hardware call is made, but the timestamps
            // above are already updated.
            VibrationTool.Init();
            if (VibrationTool.vibrator == null)
            {
                return;
            }

            long ms = isBig ? HitHardwareMsBig : HitHardwareMsSmall;
            if (VibrationTool.vibrationEffect != null)
            {
                // Android VibrationEffect.createOneShot takes a duration in milliseconds and an
                // amplitude; without that class the plain millisecond vibrate is used.
                AndroidJavaObject effect = VibrationTool.vibrationEffect.CallStatic<AndroidJavaObject>(
                    "createOneShot", ms, isBig ? HitHardwareAmplitudeBig : HitHardwareAmplitudeSmall);
                VibrationTool.vibrator.Call("vibrate", effect);
            }
            else
            {
                VibrationTool.VibrateAndroid(ms);
            }
        }

        /// <summary>
        /// Feeds one hit into the total damage display. Negative differences clamp to zero, and
        /// only HP and shield make up the total. Each endTime goes into _historyTimes, and a hit
        /// counts as the end only if its endTime is the largest seen, which then clears the
        /// history. Example: with 8 in the history, a hit with end 5 and hitIsEnd true is added but
        /// no longer ends; a later hit with end 8 and hitIsEnd true clears the list.
        /// </summary>
        private void SetTotalDamage(HitResult hitResult = null, bool hitIsEnd = true, long endTime = 0, int hitStatus = -1)
        {
            float damageHP = hitResult.BeforeHP - hitResult.AffterHP;
            float damageShield = hitResult.BeforeShield - hitResult.AffterShield;
            // The temporary shield loss is clamped but is not added to total below.
            float damageTmpShield = hitResult.BeforeTmpShield - hitResult.AffterTmpShield;
            if (damageHP <= 0)
            {
                damageHP = 0;
            }

            if (damageShield <= 0)
            {
                damageShield = 0;
            }

            if (damageTmpShield <= 0)
            {
                damageTmpShield = 0;
            }

            // A shield that existed and ends at -1 counts as zero loss.
            if (hitResult.BeforeTmpShield >= 0 && hitResult.AffterTmpShield == -1)
            {
                damageTmpShield = 0;
            }
            
            Log($"SetTotalDamage hp:{damageHP} shield:{damageShield} tmpShield:{damageTmpShield}");
            float total = damageHP + damageShield;
            // Approximately rather than ==, since the values are floats.
            bool isZero = Mathf.Approximately(total, 0);

            if (IsNewEndTime(endTime))
            {
                _historyTimes.Add(endTime);
                if (_historyTimes.Max() > endTime && hitIsEnd)
                {
                    hitIsEnd = false;
                }
                else if (_historyTimes.Max() == endTime && hitIsEnd)
                {
                    _historyTimes = new List<long>();
                }
            }
            else
            {
                // IsNewEndTime returns false only when the list already holds endTime, so Max()
                // cannot meet an empty list here.
                if (_historyTimes.Max() > endTime)
                {
                    hitIsEnd = false;
                }
                else if (_historyTimes.Max() == endTime && hitIsEnd)
                {
                    _historyTimes = new List<long>();
                }
            }

            // Zero damage: only report the end of the combo
            if (isZero)
            {
                if (hitIsEnd == false)
                {
                    return;
                }

                TotalDamageItem zeroItem =
                    CharacterTotalDamage != null ? CharacterTotalDamage.FindModule<TotalDamageItem>() : null;
                if (zeroItem == null) return;
                // A zero-damage end still sends an end marker with total 0.
                zeroItem.SetData(true, 0, 0, hitStatus);
                zeroItem.Refresh();
                return;
            }

            // Non-zero damage: stop a running shake and reset the rotation
            if (CharacterTotalDamage != null)
            {
                // Killing fires OnKill, which also resets the rotation; the explicit reset below
                // covers the case where no tween was running.
                _totalDamageShake?.Kill();
                _totalDamageShake = null;
                CharacterTotalDamage.transform.localRotation = Quaternion.identity;
                // Crit: shake the total damage for 0.3s
                if (hitStatus == (int)HitStatus.Crit)
                {
                    Transform totalDamageTrans = CharacterTotalDamage.transform;
                    // DOTween shake for 0.3s, up to HitShakeSizeBig degrees on Z, with vibrato 10,
                    // randomness 40 and no fade. SetUpdate(true) lets it run while Time.timeScale
                    // is 0.
                    _totalDamageShake = totalDamageTrans.DOShakeRotation(0.3f,
                        new Vector3(0f, 0f, HitShakeSizeBig), 10, 40f, false)
                        .SetUpdate(true)
                        .OnKill(() =>
                        {
                            // Unity's null check skips a transform destroyed before the tween
                            // ends.
                            if (totalDamageTrans != null)
                            {
                                totalDamageTrans.localRotation = Quaternion.identity;
                            }
                        });
                }
            }

            TotalDamageItem totalDamageItem = CharacterTotalDamage != null
                ? CharacterTotalDamage.FindModule<TotalDamageItem>()
                : null;
            if (totalDamageItem == null)
            {
                return;
            }
            // The second argument is the total, and the third is always 0 here.
            totalDamageItem.SetData(hitIsEnd, total, 0, hitStatus);
            totalDamageItem.Refresh();
            totalDamageItem.DoScale();
        }

        // Stops the shake and recycles the total damage display
        private void ForceRecycleTotalDamage()
        {
            _totalDamageShake?.Kill();
            _totalDamageShake = null;
            // Clearing the end-time history makes the next hit start a fresh group.
            _historyTimes.Clear();
            if (CharacterTotalDamage == null) return;
            CharacterTotalDamage.transform.localRotation = Quaternion.identity;
            CharacterTotalDamage.FindModule<TotalDamageItem>()?.ForceRecycle();
        }

        /// <summary>
        /// True when endTime is not yet in _historyTimes, including when the list is empty.
        /// SetTotalDamage adds an end time only after a true result, so the list holds no
        /// duplicates.
        /// </summary>
        private bool IsNewEndTime(long endTime = 0)
        {
            if (_historyTimes.Count == 0)
            {
                return true;
            }

            foreach (var roundEndTime in _historyTimes)
            {
                if (roundEndTime == endTime)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills this character's modules from the table snapshot. It returns early only when the
        /// error code is non-zero and the error string is non-empty together; either one alone
        /// still proceeds.
        /// </summary>
        protected virtual void TableInit(TableInit tableInit)
        {
            if (tableInit.e != 0 && tableInit.ErrString != "")
            {
               return;
            }

            if (tableInit.Players != null)
            {
                foreach (Player player in tableInit.Players)
                {
                    if (player.Account == Account)
                    {
                        CharacterPlayer.FindModule<GamePlayerInfoModule>().SetData(player.CharacterID, player.NickName,
                            "", player.Account);
                        // The same call in UserReset passes true; otherwise the two set the same
                        // modules.
                        CharacterPlayer.FindModule<EnergyBarBaseManage>().SetData(player, false);
                        CharacterPlayer.FindModule<EnergyBarPowerManage>().SetData(player.PowerLevel, player.PowerPercent);
                        // Apply the table's power level without animation
                        CharacterPlayer.FindModule<CharacterInfoAnimationModule>()?.SetLevelImmediate(player.PowerLevel);
                        CharacterPlayer.FindModule<TemporaryShieldModule>()
                            .TemporaryShield = $"{player.TmpShield}";
                        CharacterPlayer.FindModule<TemporaryShieldModule>().SetTextColor(player.SkillID);
                        CharacterPlayer.FindModule<GamePlayerInfoModule>().Refresh();
                        CharacterPlayer.FindModule<EnergyBarBaseManage>().Refresh();
                        CharacterPlayer.FindModule<TemporaryShieldModule>().Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Makes two passes over the packet. The first updates power and shows status words for
        /// every entry on this Account, even those SetPlayer later skips. The second queues the
        /// matching entries and starts playback only when nothing is playing.
        /// </summary>
        protected virtual void TableHit(TableHit tableHit)
        {
            if (tableHit.Players != null && tableHit.Players.Count > 0)
            {
                for (int index = 0; index < tableHit.Players.Count; index++)
                {
                    Player player = tableHit.Players[index];
                    if (player.Account == Account && player.SkillHit.HitResult.Count > 0)
                    {
                        foreach (HitResult hitResult in player.SkillHit.HitResult)
                        {
                            CharacterPlayer.FindModule<EnergyBarPowerManage>().SetPower(hitResult.BeforePowerLevel,
                                hitResult.BeforePowerPercent, hitResult.AffterPowerLevel, hitResult.AffterPowerPercent);
                        }

                        Log($"HitStatus:{player.HitStatus} HitMode:{player.HitMode}");
                        switch (player.HitStatus)
                        {
                            // Increase status passes status 0 while Immune passes its own status,
                            // though both show a zero-value HP word.
                            case (int)HitStatus.Increase:
                                switch (player.HitMode)
                                {
                                    case "Damage":
                                        floatingWordCreaterModule.CloneDamage(0, $"HP", 0);
                                        break;
                                    case "Increase":
                                        floatingWordCreaterModule.CloneIncrease(0, $"HP", 0);
                                        break;
                                }

                                break;
                            case (int)HitStatus.Immune:
                                switch (player.HitMode)
                                {
                                    case "Damage":
                                        floatingWordCreaterModule.CloneDamage(0, $"HP", player.HitStatus);
                                        break;
                                    case "Increase":
                                        floatingWordCreaterModule.CloneIncrease(0, $"HP", player.HitStatus);
                                        break;
                                    case "TmpShield":
                                        floatingWordCreaterModule.CloneIncrease(0, $"HP", player.HitStatus);
                                        break;
                                }

                                break;
                            // ShieldBlock and Parry share one word, shown only in Damage mode.
                            case (int)HitStatus.ShieldBlock:
                            case (int)HitStatus.Parry:
                                if (player.HitMode == "Damage")
                                {
                                    floatingWordCreaterModule.CloneBlockShield();
                                }

                                break;
                            case (int)HitStatus.Invincible:
                                if (player.HitMode == "Damage")
                                {
                                    floatingWordCreaterModule.CloneInvincible();
                                }

                                break;
                        }
                    }
                }

                if (CheckDataAboutMySelf(tableHit.Players))
                {
                    // Read before SetPlayer adds players, because the check is false whenever the
                    // queue is empty.
                    bool keepSequence = IsHitSequencePlaying();
                    for (int index = 0; index < tableHit.Players.Count; index++)
                    {
                        Player player = tableHit.Players[index];
                        SetPlayer(player);
                    }

                    // A hit sequence is already playing: players added by SetPlayer are processed
                    // when the current sequence finishes (OnTotalComplete -> Play).
                    if (!keepSequence)
                    {
                        Play();
                    }
                }
            }
        }

        /// <summary>
        /// Like TableInit, but it reads the nested table, also restores the power bar, and checks
        /// no error fields.
        /// </summary>
        private void UserReset(UserResetInfo userResetInfo)
        {
            if (userResetInfo.TableInit?.Players != null)
            {
                foreach (Player player in userResetInfo.TableInit.Players)
                {
                    if (player.Account == Account)
                    {
                        CharacterPlayer.FindModule<GamePlayerInfoModule>().SetData(player.CharacterID, player.NickName,
                            "", player.Account);
                        CharacterPlayer.FindModule<EnergyBarBaseManage>().SetData(player, true);
                        CharacterPlayer.FindModule<EnergyBarPowerManage>().SetData(player.PowerLevel, player.PowerPercent);
                        // Restore the power bar from the table's values
                        CharacterPlayer.FindModule<EnergyBarPowerManage>().RestorePower(player.PowerLevel, player.PowerPercent);
                        CharacterPlayer.FindModule<TemporaryShieldModule>()
                            .TemporaryShield = $"{player.TmpShield}";
                        CharacterPlayer.FindModule<TemporaryShieldModule>().SetTextColor(player.SkillID);
                        CharacterPlayer.FindModule<GamePlayerInfoModule>().Refresh();
                        CharacterPlayer.FindModule<EnergyBarBaseManage>().Refresh();
                        CharacterPlayer.FindModule<TemporaryShieldModule>().Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Entries in state Fail leave the power bar unchanged.
        /// </summary>
        private void TableSkillRelease(TableSkillRelease tableSkillRelease)
        {
            foreach (Player player in tableSkillRelease.Players)
            {
                if (player.Account == Account && player.State != "Fail")
                {
                    CharacterPlayer.FindModule<EnergyBarPowerManage>().SetPower(player.SkillRelease.BeforePowerLevel,
                        player.SkillRelease.BeforePowerPercent, player.SkillRelease.AffterPowerLevel,
                        player.SkillRelease.AffterPowerPercent);
                }
            }
        }

        /// <summary>
        /// Each AddResult entry moves the power bar from its Before values to its After values.
        /// </summary>
        private void TableAddPower(TableAddPower tableAddPower)
        {
            if (tableAddPower.Players != null && tableAddPower.Players.Count > 0)
            {
                for (int index = 0; index < tableAddPower.Players.Count; index++)
                {
                    Player player = tableAddPower.Players[index];
                    if (player.Account == Account && player.AddResult.Count > 0)
                    {
                        foreach (HitResult hitResult in player.AddResult)
                        {
                            CharacterPlayer.FindModule<EnergyBarPowerManage>().SetPower(hitResult.BeforePowerLevel,
                                hitResult.BeforePowerPercent, hitResult.AffterPowerLevel, hitResult.AffterPowerPercent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any skill break on this Account sets the temporary shield label to -1.
        /// </summary>
        private void TableSkillBreak(TableSkillBreak tableSkillBreak)
        {
            foreach (Player player in tableSkillBreak.Players)
            {
                if (player.Account == Account)
                {
                    CharacterPlayer.FindModule<TemporaryShieldModule>()
                        .TemporaryShield = "-1";
                    CharacterPlayer.FindModule<TemporaryShieldModule>().Refresh();
                }
            }
        }

        private void ResetTemporaryShield(string targetAccount)
        {
            if (targetAccount == Account)
            {
                CharacterPlayer.FindModule<TemporaryShieldModule>()
                    .TemporaryShield = "-1";
                CharacterPlayer.FindModule<TemporaryShieldModule>().Refresh();
            }
        }

        /// <summary>
        /// Order matters: CharacterPlayer is initialized before any module lookup, and
        /// floatingWordCreaterModule is read only after CharacterFloatingWord is found by child
        /// name.
        /// </summary>
        protected override void InitializeUI()
        {
            base.InitializeUI();

            CharacterPlayer.Initialization();
            CharacterFloatingWord = RootTransformCache.Select(transform, "FloatingWordCreater")
                .GetComponent<Character>();
            // Unity's bool conversion skips a display that is unassigned or destroyed.
            if (CharacterTotalDamage)
            {
                CharacterTotalDamage.Initialization();
                GameObject titleObj = RootTransformCache.Select(CharacterTotalDamage.transform, "txt_TotalDamageTitle");
                _txtTotalDamageTitle = titleObj != null ? titleObj.GetComponent<Text>() : null;
            }
            floatingWordCreaterModule = CharacterFloatingWord.FindModule<FloatingWordCreaterModule>();
        }

        /// <summary>
        /// Reads the title from localization each time the canvas is shown, so a language change
        /// appears at the next show.
        /// </summary>
        public override void ShowCanvas()
        {
            base.ShowCanvas();
            if (_txtTotalDamageTitle != null)
            {
                _txtTotalDamageTitle.text = MonoSingleton<Utility.Localization.LocalizationMGR>.Inst.GetLocalizedString("8267");
            }
        }

        /// <summary>
        /// Subscribes to all four event types and the three tween callbacks. UnregisterEvent
        /// removes the same method groups, and the removal works because delegates compare equal by
        /// target and method.
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            Utility.Event.EventMGR.Subscribe<GameCharacterEvent>(this);
            Utility.Event.EventMGR.Subscribe<GameEvent>(this);
            Utility.Event.EventMGR.Subscribe<BaseTutorialEvent>(this);
            Utility.Event.EventMGR.Subscribe<TutorialSimulationEvent>(this);
            CharacterPlayer.FindModule<EnergyBarTweenPlayer>().OnStart += OnStart;
            CharacterPlayer.FindModule<EnergyBarTweenPlayer>().OnComplete += OnComplete;
            CharacterPlayer.FindModule<EnergyBarTweenPlayer>().OnTotalComplete += OnTotalComplete;
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            Utility.Event.EventMGR.UnSubscribe<GameCharacterEvent>(this);
            Utility.Event.EventMGR.UnSubscribe<GameEvent>(this);
            Utility.Event.EventMGR.UnSubscribe<BaseTutorialEvent>(this);
            Utility.Event.EventMGR.UnSubscribe<TutorialSimulationEvent>(this);
            CharacterPlayer.FindModule<EnergyBarTweenPlayer>().OnStart -= OnStart;
            CharacterPlayer.FindModule<EnergyBarTweenPlayer>().OnComplete -= OnComplete;
            CharacterPlayer.FindModule<EnergyBarTweenPlayer>().OnTotalComplete -= OnTotalComplete;
        }

        protected override void InitializeData()
        {
            base.InitializeData();

        }

        /// <summary>
        /// Empties the queue and per-hit state, resets the tween module and turns off the power bar
        /// flashing. The queue and word lists are replaced, while the per-mode lists are cleared in
        /// place.
        /// </summary>
        private void Reset()
        {
            Log("Reset");
            _playerHits = new List<Player>();
            _playerHitIndex = 0;
            _hitResultIndex = 0;
            _floatingWordInfos = new List<FloatingWordInfo>();
            _playerDamageHitResult.Clear();
            _playerDamageHitStatus.Clear();
            _playerIncreaseHitResult.Clear();
            CharacterPlayer.FindModule<EnergyBarTweenPlayer>().Reset();
            CharacterPlayer.FindModule<EnergyBarPowerManage>().SetSkillEnergy(false);
        }

        private void Log(string msg)
        {
        }

        /// <summary>
        /// End times of the hits feeding the current total. SetTotalDamage and IsNewEndTime read
        /// it, and ForceRecycleTotalDamage clears it.
        /// </summary>
        private List<long> _historyTimes = new List<long>();
    }
}
