/*
 * Spawns floating numbers and labels by copying a named child template under this object, raising
 * each copy over a fixed time and then destroying it. Every live copy is tracked in _words so
 * Reset can stop and remove those still moving, and each copy's own tween takes it off the list
 * when done.
 */
using System.Collections.Generic;
using DG.Tweening;
using QUAMEDOR;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Other;

namespace GameCharacter
{
    /// <summary>
    /// 飄字：複製子節點範本（word_Damage / word_Increase / word_Block / word_Invincible），上飄後回收。
    /// kind 為 HP / Shield / TmpShield；爆擊的數字放大。
    /// </summary>
    public class FloatingWordCreaterModule : CharacterModule
    {
        private const float FloatTime = 0.8f;
        private const float FloatHeight = 80f;
        private readonly List<GameObject> _words = new List<GameObject>();

        public void CloneDamage(float value, string kind, int hitStatus)
        {
            // For example, a value of 120 with kind HP and a crit hit status makes a copy named
            // Damage_HP showing -120 at 1.5 times scale.
            Clone("word_Damage", $"Damage_{kind}", $"-{value}", hitStatus);
        }

        public void CloneIncrease(float value, string kind, int hitStatus)
        {
            Clone("word_Increase", $"Increase_{kind}", $"+{value}", hitStatus);
        }

        public void CloneBlockShield()
        {
            Clone("word_Block", "Block", null, 0);
        }

        public void CloneInvincible()
        {
            Clone("word_Invincible", "Invincible", null, 0);
        }

        public void Reset()
        {
            foreach (var word in _words)
            {
                if (word == null) continue;
                // DOKill stops the tween without running its completion, so the callback that
                // removes the word from _words cannot change the list during this loop.
                word.transform.DOKill();
                Destroy(word);
            }
            _words.Clear();
        }

        private void Clone(string template, string name, string text, int hitStatus)
        {
            GameObject source = Utilities.Select(RootTransformCache, transform, template);
            // Nothing is created when the template child is missing.
            if (source == null) return;
            GameObject word = Instantiate(source, transform);
            word.name = name;
            word.SetActive(true);
            // Block and invincible words pass null text and keep the template's own text.
            if (text != null) word.GetComponent<Text>().text = text;
            word.transform.localScale = Vector3.one * (hitStatus == (int)HitStatus.Crit ? 1.5f : 1f);
            _words.Add(word);
            word.transform.DOLocalMoveY(word.transform.localPosition.y + FloatHeight, FloatTime).OnComplete(() =>
            {
                _words.Remove(word);
                Destroy(word);
            });
        }
    }
}
