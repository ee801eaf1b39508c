using UnityEngine;

namespace TalbeNix.GlassUI.Custom
{
    /// <summary>
    /// Utility script to size a plane quad to fit the 
    /// entire camera area, maintaining its aspect ratio
    /// 
    /// Useful for video quads, sprite stuff etc.
    /// </summary>
    
    public class VideoQuadAutoSizer : MonoBehaviour
    {
        /// <summary>
        /// Flag to check if we should only update when resolution change
        /// or ALWAYS make sure the quad size is correct (expensive)
        /// </summary>
        public bool updateOnlyWhenResolutionChanged = true;

        /// <summary>
        /// Video width to calculate aspect ratio for
        /// </summary>
        public float videoWidth;

        /// <summary>
        /// Video height to calculate aspect ratio for
        /// </summary>
        public float videoHeight;

        /// <summary>
        /// How much bigger we want to make it, to ensure it
        /// fills the entire screen
        /// </summary>
        public float sizeDivisor = 1.0f;

        float videoAspect;
        Resolution res;
        Camera camera;

        void Start()
        {
            camera = Camera.main;
            res = new Resolution { width = Screen.width, height = Screen.height };
            // videoHeight must be nonzero, or the aspect becomes infinite or NaN.
            videoAspect = videoWidth / videoHeight;
            UpdateQuadSize();
        }

        /// <summary>
        /// Checks run at the fixed physics rate, not once per rendered frame.
        /// </summary>
        void FixedUpdate()
        {
            if (updateOnlyWhenResolutionChanged)
            {
                if (res.width != Screen.width || res.height != Screen.height)
                {
                    UpdateQuadSize();
                    // Stored after resizing so the same change does not resize again.
                    res = new Resolution { width = Screen.width, height = Screen.height };
                }
            }
            else
            {
                UpdateQuadSize();
            }
        }

        void UpdateQuadSize()
        {
            float currentAspect = (float)Screen.width / Screen.height;
            float newWidth, newHeight;

            // E.g. orthographicSize 5, a 1920x1080 screen (1.78) and 4:3 video (1.33): width 17.78
            // and height 13.33. The width matches the view, and the quad extends past the top and
            // bottom.
            if (currentAspect > videoAspect)
            {
                // Screen is wider than video, so fit the width
                newHeight = camera.orthographicSize * 2.0f;
                newWidth = newHeight * currentAspect;
                newWidth = newWidth / sizeDivisor;
                newHeight = newWidth / videoAspect;
            }
            else
            {
                // Screen is taller than video, so fit the height
                newHeight = camera.orthographicSize * 2.0f / sizeDivisor;
                newWidth = newHeight * videoAspect;
            }

            transform.localScale = new Vector3(newWidth, newHeight, 1);
        }
    }
}
