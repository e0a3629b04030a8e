using System;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.General
{
    /// <summary>
    /// The size of the screen in world units, as the orthographic main camera shows it.
    /// </summary>
    public class ScreenManager : SingletonMonoBehaviour<ScreenManager>
    {
        public event Action EventAspectRatioChanged;

        private float aspectRatio;

        public float HalfHeight
        {
            get { return Camera.main.orthographicSize; }
        }

        public float Height
        {
            get { return 2 * HalfHeight; }
        }

        public float HalfWidth
        {
            get { return HalfHeight * Screen.width / Screen.height; }
        }

        /// <summary>
        /// World units per screen pixel.
        /// </summary>
        public float ScreenToWorldDistance
        {
            get { return Height / Screen.height; }
        }

        /// <summary>
        /// The part of the world the main camera shows.
        /// </summary>
        public Rect VisibleIngameRect
        {
            get
            {
                Vector3 center = Camera.main.transform.position;
                return new Rect(center.x - HalfWidth, center.y - HalfHeight, 2 * HalfWidth, Height);
            }
        }

        private void Awake()
        {
            aspectRatio = (float)Screen.width / Screen.height;
        }

        private void Update()
        {
            float currentAspectRatio = (float)Screen.width / Screen.height;
            if (currentAspectRatio != aspectRatio)
            {
                aspectRatio = currentAspectRatio;
                if (EventAspectRatioChanged != null)
                {
                    EventAspectRatioChanged();
                }
            }
        }
    }
}
