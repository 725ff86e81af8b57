/*
 * Keeps a character's HP, max HP, shield and dead flag and draws them into an HP fill image, HP
 * and shield texts and a dead marker, all found in Initialization. SetData and SetDeadDisplay only
 * store values, while the damage, heal, shield and max-HP setters store the after value and redraw
 * at once. Refresh reads only the stored fields, so a stored change appears on the next Refresh.
 */
using QUAMEDOR;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Other;

namespace GameCharacter
{
    /// <summary>
    /// 血量與護盾條
    /// </summary>
    public class EnergyBarBaseManage : CharacterModule
    {
        private Image _imgHP;
        private Text _txtHP;
        private Text _txtShield;
        private GameObject _objDead;
        private float _hp;
        private float _maxHP;
        private float _shield;
        private bool _isDead;

        public float HP => _hp;
        public float Shield => _shield;

        public override void Initialization()
        {
            base.Initialization();
            _imgHP = Utilities.Select(RootTransformCache, transform, "img_HP")?.GetComponent<Image>();
            _txtHP = Utilities.Select(RootTransformCache, transform, "txt_HP")?.GetComponent<Text>();
            _txtShield = Utilities.Select(RootTransformCache, transform, "txt_Shield")?.GetComponent<Text>();
            _objDead = Utilities.Select(RootTransformCache, transform, "img_Dead");
        }

        /// <summary>
        /// 以桌面玩家資料設定；isReset 為重連快照（清掉陣亡表現）
        /// </summary>
        public void SetData(Player player, bool isReset)
        {
            _hp = player.HP;
            _maxHP = player.MaxHP;
            _shield = player.Shield;
            // The dead flag is cleared only by a reset snapshot or positive HP; a non-reset
            // snapshot with 0 HP keeps whatever flag was already set.
            if (isReset || _hp > 0) _isDead = false;
        }

        public void DamageHP(float before, float after) { _hp = after; Refresh(); }

        public void DamageShield(float before, float after) { _shield = after; Refresh(); }

        public void IncreaseHP(float before, float after) { _hp = after; Refresh(); }

        public void IncreaseShield(float before, float after) { _shield = after; Refresh(); }

        public void SetNewMaxHP(float beforeMaxHP, float afterMaxHP, float beforeHP, float afterHP)
        {
            _maxHP = afterMaxHP;
            _hp = afterHP;
            Refresh();
        }

        /// <summary>
        /// 結算時血量歸零陣亡
        /// </summary>
        public void SetDeadDisplay(Player player)
        {
            // Sets the state Refresh needs to show the dead marker with an empty bar.
            _hp = 0;
            _isDead = true;
        }

        public void Reset()
        {
            _isDead = false;
            Refresh();
        }

        public void Refresh()
        {
            // Fill is HP over max HP clamped to 0..1: 30 of 120 gives 0.25, 150 of 120 gives 1,
            // and a max of 0 gives 0 instead of dividing.
            if (_imgHP != null) _imgHP.fillAmount = _maxHP > 0 ? Mathf.Clamp01(_hp / _maxHP) : 0f;
            if (_txtHP != null) _txtHP.text = $"{_hp}/{_maxHP}";
            if (_txtShield != null)
            {
                _txtShield.text = $"{_shield}";
                // The shield text is hidden whenever the shield is 0 or below.
                _txtShield.gameObject.SetActive(_shield > 0);
            }
            if (_objDead != null) _objDead.SetActive(_isDead);
        }
    }
}
