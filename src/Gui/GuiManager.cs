/*
 * Supports immediate-mode GUI drawing for screens viewed from two opposite sides. Depending on
 * Direction, DrawRotated draws the same content once or twice with a rotated GUI matrix.
 * ScreenWidth and ScreenHeight report the logical size of one side's drawing area.
 * GetScreenPosition maps world points to GUI pixels with the origin at the top left. Awake caches
 * VisualSettings and the main camera, which the other members use.
 */
using Assets.Scripts.General;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Helper;
using System;
using UnityEngine;

namespace Assets.Scripts.Gui
{
    /// <summary>
    /// Handles common functions of the GUI, like rotated drawing and screen dimensions.
    /// </summary>
    public class GuiManager : SingletonMonoBehaviour<GuiManager>
    {
        /// <summary>
        /// Normal draws unrotated. LeftRight turns each copy by ±90°. UpDown flips one copy by
        /// 180°.
        /// </summary>
        private enum Direction
        {
            Normal = 0,
            LeftRight = 1,
            UpDown = 2
        }

        [SerializeField]
        private Direction direction;

        protected VisualSettings visualSettings;
        protected Camera mainCamera;
        
        #region public methods

        /// <summary>
        /// Calculates the screen position (pixel location) with 0,0 being the left-upper point of the screen.
        /// </summary>
        /// <param name="worldPosition">The world position.</param>
        /// <returns></returns>
        public Vector2 GetScreenPosition(Vector2 worldPosition)
        {
            Vector3 screenPosition = mainCamera.WorldToScreenPoint(worldPosition);
            // WorldToScreenPoint counts y from the bottom, so y is flipped. With a screen height
            // of 1080, a screen y of 100 becomes 980.
            screenPosition.y = Screen.height - screenPosition.y;
            return screenPosition;
        }

        #endregion

        #region general functionality

        protected virtual void Awake()
        {
            visualSettings = VisualSettings.Instance;
            mainCamera = Camera.main;
        }

        /// <summary>
        /// A rotationSign of 0 draws twice (+1, then −1), while 1 or −1 draws only that copy. Any
        /// other value draws nothing, but the matrix is still reset.
        /// </summary>
        public void DrawRotated(Action drawMethod, int rotationSign = 0)
        {
            if (rotationSign == 0 || rotationSign == 1)
            {
                this.SetGuiRotation(+1);
                drawMethod();
            }

            if (rotationSign == 0 || rotationSign == -1)
            {
                this.ResetGuiRotation();
                // The matrix is reset first because SetGuiRotation multiplies onto the current
                // GUI.matrix, so the +1 transform would otherwise remain.
                this.SetGuiRotation(-1);
                drawMethod();
            }

            // The identity matrix is restored, so GUI drawn later is not rotated.
            this.ResetGuiRotation();
        }

        private void SetGuiRotation(int rotationSign)
        {
            if (direction == Direction.Normal)
                return;

            if (direction == Direction.LeftRight)
            {
                // The copy is turned by 90° times the sign around the screen center, then shifted
                // by ((width − height)/2, height/2). On a 1920×1080 screen that shift is (420,
                // 540).
                GUIUtility.RotateAroundPivot(90 * rotationSign, new Vector2(Screen.width / 2.0f, Screen.height / 2.0f));
                GUI.matrix *= Matrix4x4.TRS(new Vector3((Screen.width - Screen.height) / 2.0f,
                    Screen.height * 0.5f), Quaternion.identity, Vector3.one);
            }
            else
            {
                // Content is shifted down by half the height before any rotation. The +1 copy
                // therefore lands in the lower half, and the −1 copy, turned 180° about the
                // center, lands upside down in the upper half.
                if (rotationSign == -1)
                    GUIUtility.RotateAroundPivot(180, new Vector2(Screen.width / 2.0f, Screen.height / 2.0f));
                GUI.matrix *= Matrix4x4.TRS(new Vector3(0, Screen.height * 0.5f), Quaternion.identity, Vector3.one);
            }
        }

        private void ResetGuiRotation()
        {
            GUI.matrix = Matrix4x4.identity;
        }

        public float ScreenWidth
        {
            get
            {
                switch (direction)
                {
                    case Direction.Normal:
                    case Direction.UpDown:
                        // In UpDown mode each side still spans the full screen width.
                        return Screen.width;
                    case Direction.LeftRight:
                        // In LeftRight mode content is turned 90°, so the logical width is the
                        // screen height.
                        return Screen.height;
                    default:
                        // This is reached only for a value outside the enum, such as a bad
                        // serialized value.
                        throw new NotImplementedException(direction.ToString());
                }
            }
        }

        public float ScreenHeight
        {
            get
            {
                switch (direction)
                {
                    case Direction.Normal:
                        return Screen.height;
                    case Direction.UpDown:
                        // Each side gets half the screen height.
                        return Screen.height / 2.0f;
                    case Direction.LeftRight:
                        // With a 1920×1080 screen in LeftRight mode the logical height is 960,
                        // while ScreenWidth gives 1080.
                        return Screen.width / 2.0f;
                    default:
                        throw new NotImplementedException(direction.ToString());
                }
            }
        }

        public float HalfScreenWidth
        {
            get
            {
                return this.ScreenWidth / 2.0f;
            }
        }

        public float HalfScreenHeight
        {
            get
            {
                return this.ScreenHeight / 2.0f;
            }
        }

        #endregion
        #region debug

        /// <summary>
        /// Draws gray labels at the top, center, bottom, left and right of the logical drawing
        /// area, positioned with ScreenWidth and ScreenHeight.
        /// </summary>
        private void DebugTestPattern()
        {
            Color color = Color.gray;
            UnityHelper.SetFont(visualSettings.FontDefault, 0.02f);
            UnityHelper.ShowText("Up", new Vector2(ScreenWidth / 2, 0),
                UnityHelper.AnchorUpperCenter, color, TextAlignment.Left, false, false);
            UnityHelper.ShowText("Center", new Vector2(ScreenWidth / 2, ScreenHeight / 2),
                UnityHelper.AnchorCenter, color, TextAlignment.Left, false, false);
            UnityHelper.ShowText("Down", new Vector2(ScreenWidth / 2, ScreenHeight),
                UnityHelper.AnchorLowerCenter, color, TextAlignment.Left, false, false);
            UnityHelper.ShowText("Left", new Vector2(0, ScreenHeight / 2),
                UnityHelper.AnchorCenterLeft, color, TextAlignment.Left, false, false);
            UnityHelper.ShowText("Right", new Vector2(ScreenWidth, ScreenHeight / 2),
                UnityHelper.AnchorCenterRight, color, TextAlignment.Left, false, false);
        }

        #endregion
	}
}
