/*
 * Keeps static references to a loading screen that already exists in the scene; it is found by
 * name and kept across scene loads. Init must run first. It finds the root object, records its
 * Canvas, scales the background to cover the canvas and empties the progress bar. After that, the
 * setters skip any element that is missing, and Destory removes the screen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZallaRio{
	
    public class LoadingView
    {
        static GameObject m_canvas;
        static GameObject m_ui;
        static Text txtProgress;
        static Text txtVersion;
        static Image imgProgress;
        static RectTransform bg_img;

        public static void Init()
        {
            m_ui = GameObject.Find("PreLoadingUI@Loading");
            // When the object is absent, Init returns early; the cached components then stay null,
            // so the progress setters do nothing.
            if (m_ui == null)
                return;
            GameObject.DontDestroyOnLoad(m_ui);

            // The Canvas component sits on m_ui itself, so m_canvas ends up as the same GameObject
            // as m_ui.
            m_canvas = m_ui.GetComponent<Canvas>().gameObject;
            InitUI();
        }

        //背景图片适应canvas大小
        public static void BGExpandMatchCanvas(RectTransform rectTransform)
        {
            Rect canvasRect = m_canvas.GetComponent<RectTransform>().rect;
            Rect bgRect = rectTransform.rect;

            //图片水平适配canvas的缩放值
            float widthScale = canvasRect.width / bgRect.width;
            //图片垂直适配canvas的缩放值
            float heightScale = canvasRect.height / bgRect.height;

            //缩放应找出大的比例
            float finalScale = Mathf.Max(widthScale, heightScale);
            Debug.Log("widthScale:" + widthScale);
            Debug.Log("heightScale:" + heightScale);
            // The larger ratio makes the image cover the whole canvas and crops the other axis.
            // For example, a 1920x1080 canvas over a 1280x1080 image gives ratios of 1.5 and 1.0,
            // so the scale is 1.5.
            rectTransform.localScale = new Vector3(finalScale, finalScale, finalScale);
        }

        private static void InitUI()
        {
            imgProgress = FindImage("img_progressbar");
            txtProgress = FindText("txt_progress");
            txtVersion = FindText("txt_version");
            bg_img = FindRectTransform("bg_img");

            BGExpandMatchCanvas(bg_img);
            if (imgProgress != null)
            {
                // The bar starts empty; the progress setters take a fill amount from 0 to 1.
                imgProgress.fillAmount = 0;
            }
        }

        private static Button FindButton(string path)
        {
            return m_ui.transform.Find(path).GetComponent<Button>();
        }

        private static Image FindImage(string path)
        {
            return m_ui.transform.Find(path).GetComponent<Image>();
        }

        private static Text FindText(string path)
        {
            return m_ui.transform.Find(path).GetComponent<Text>();
        }

        private static RectTransform FindRectTransform(string path)
        {
            return m_ui.transform.Find(path).GetComponent<RectTransform>();
        }

        public static void SetProgressText( string text )
        {
            if (txtProgress != null)
            {
                txtProgress.text = text;
            }
        }

        public static void SetProgress(float progress)
        {
            if (imgProgress != null)
            {
                // Progress is passed straight to fillAmount, so 0.25 fills a quarter of the bar.
                imgProgress.fillAmount = progress;
            }
		}

        public static void SetProgressText( string text , float progress)
        {
            if (txtProgress != null)
            {
                txtProgress.text = text;
            }

            if (imgProgress != null)
            {
                imgProgress.fillAmount = progress;
            }
        }

        public static void Destory()
        {
            if (m_ui != null)
            {
                // Because m_canvas is m_ui's own GameObject, both Destroy calls name the same
                // object.
                UnityEngine.Object.Destroy(m_ui);
            }

            if (m_canvas != null)
            {
                Object.Destroy(m_canvas);
            }
        }
    }
}
