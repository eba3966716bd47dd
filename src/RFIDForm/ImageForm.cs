/*
 * Shows one item's image in a borderless form and sizes the form to fit the image. The constructor
 * copies the item's id, name and url, uses the name as the window title, then loads the url as an
 * image file. If the image is wider or taller than the primary screen it is scaled down to fit,
 * and the picture box and form are resized to match. Item is the record passed in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RFIDForm
{
    public class ImageForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;
        private string imageFile = "";
        private string titleText = "";
        private long id = 0;

        /// <summary>
        /// InitializeComponent must run first because it creates pictureBox1, which SetImage writes
        /// to.
        /// </summary>
        public ImageForm(Item item)
        {
            InitializeComponent();
            this.id = item.id;
            this.titleText = item.name;
            this.imageFile = item.url;

            this.Text = this.titleText;
            SetImage();
        }
       
        private void SetImage()
        {
            try
            {
                // Image.FromFile treats imageFile as a local path. If loading or scaling throws,
                // the empty catch leaves the form at its designer size with no image.
                pictureBox1.Image = Image.FromFile(this.imageFile);
                int width = pictureBox1.Image.Size.Width;
                int height = pictureBox1.Image.Size.Height;

                if (CheckImageSize(ref width, ref height))
                {
                    // The scaled Bitmap is a new copy, so the original can be disposed straight
                    // away. Disposing it releases the file that Image.FromFile holds open.
                    var original = pictureBox1.Image;
                    pictureBox1.Image = new Bitmap(original, new Size(width, height));
                    original.Dispose();
                }

                // These are the scaled sizes when scaling happened, otherwise the image's own
                // size. The form is made 20 pixels taller than the image.
                pictureBox1.Size = new Size(width, height);
                this.Width = width;
                this.Height = height + 20;
            }
            catch (Exception)
            {
            }
        }

        // 画像の大きさが画面上の限界を越えているか
        private bool CheckImageSize(ref int width, ref int height)
        {
            // Scaling keeps the aspect ratio and caps width first, then height. For a 1920x1080
            // screen, 3840x1600 becomes 1920x800 and 1000x2160 becomes 500x1080. Either capping
            // sets the return value to true.
            int iMaxWidth = Screen.PrimaryScreen.Bounds.Width;
            int iMaxHeight = Screen.PrimaryScreen.Bounds.Height;
            bool fResize = false;

            if (width > iMaxWidth)
            {
                // Float math followed by an int cast truncates, so the new height can be one pixel
                // short of the exact ratio.
                height = (int)((float)height * ((float)iMaxWidth / (float)width));
                width = iMaxWidth;
                fResize = true;
            }

            if (height > iMaxHeight)
            {
                width = (int)((float)width * ((float)iMaxHeight / (float)height));
                height = iMaxHeight;
                fResize = true;
            }

            return fResize;
        }
        /// <summary>
        /// 使用するリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void pictureBox1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            pictureBox1.Update();
        }

        #region デザイナで生成されたコード
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(-8, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(300, 280);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            // 
            // ImageForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.ControlBox = false;
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.pictureBox1 });
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImageForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "ImageForm";
            this.ResumeLayout(false);

        }
        #endregion
    }

    //--------------------------------------------------
    //	部品一つ分の情報
    //--------------------------------------------------
    public class Item
    {
        internal long id;			// ID
        internal string name;		// 名称
        /// <summary>
        /// ImageForm passes this value to Image.FromFile, so here it is used as a file path.
        /// </summary>
        internal string url;		// URL
		
        //--------------------------------------------------
        //	生成メソッド
        //--------------------------------------------------
        internal Item(long id, string name, string url)
        {
            this.id = id;
            this.name = name;
            this.url = url;
        }
    }

}
