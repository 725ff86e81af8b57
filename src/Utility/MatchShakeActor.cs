/*
 * Caches the object's RectTransform in InitializeUI and routes OnAnimationDone to Reset.
 */
using QUAMEDOR;
using Spine.Unity;
using UnityEngine;
using Utility.Event;

namespace Utility
{
	public class MatchShakeActor : MonoBehaviour
	{
		private RectTransform	rect;

		public bool	isSelf;

		public void InitializeUI()
		{
			rect = GetComponent<RectTransform>();
		}

		public void StartShake()
		{
		}

		private void OnAnimationDone()
		{
			Reset();
		}

		public void Reset()
		{

		}
	}
}
