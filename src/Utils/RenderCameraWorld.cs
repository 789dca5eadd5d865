/*
 * Captures what a separate, normally disabled camera sees into a Texture2D. SetupCapture, run as a
 * coroutine, points the camera at a new render texture of the requested size and scales its
 * orthographic size. RetrieveTexture then renders once, reads the pixels back and tears the setup
 * down, so each capture needs a fresh SetupCapture first.
 */
using UnityEngine;
using System.Collections;
using Core.Utils;

namespace Utils
{
    public class RenderCameraWorld : MonoSingleton<RenderCameraWorld>
    {
        [SerializeField]
        Camera m_CameraRenderer;

        // Render texture pars
        RenderTexture m_renderTexture;

        int m_outputWidth;
        int m_outputHeight;

        protected override void Init()
        {
            m_CameraRenderer.enabled = false;
        }

        public IEnumerator SetupCapture(int width, int height)
        {
            m_renderTexture = new RenderTexture(width, height, 24);

            // This is read before targetTexture is set, so pixelHeight is the camera's current
            // viewport height, not the new texture's. Example: 1080 pixels and a height of 540
            // give a factor of 2, which halves the orthographic size and keeps the world units per
            // pixel the same.
            float orthFactor = (float)m_CameraRenderer.pixelHeight / height;
            m_outputWidth = width;
            m_outputHeight = height;
            m_CameraRenderer.targetTexture = m_renderTexture;
            m_CameraRenderer.orthographicSize /= orthFactor;

            yield return new WaitForEndOfFrame();
        }

        public Texture2D RetrieveTexture()
        {
            m_CameraRenderer.Render();

            //Generate texture    
            RenderTexture.active = m_renderTexture;
            Texture2D texture = new Texture2D(m_outputWidth, m_outputHeight, TextureFormat.ARGB32, false);

            texture.ReadPixels(new Rect(0, 0, m_outputWidth, m_outputHeight), 0, 0);
            texture.Apply();

            //Clean up
            RenderTexture.active = null;
            Destroy(m_renderTexture);
            m_renderTexture = null;
            m_CameraRenderer.targetTexture = null;
            m_CameraRenderer.enabled = false;
            // This restores the main camera's orthographic size, not the value the camera had
            // before SetupCapture.
            m_CameraRenderer.orthographicSize = Camera.main.orthographicSize;

            return texture;
        }
    }
}
