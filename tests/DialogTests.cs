/*
 * Opens ImageForm and ItemForm directly and inspects them through controls found by name. One test
 * saves a temporary PNG twice the screen's width and expects the picture shrunk to fit. The other
 * edits the fields of a registration and clicks OK.
 */
using RfidMultiForm;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace RFIDForm.Tests
{
    /// <summary>The dialogs kept from other versions, opened as their own callers would.</summary>
    public class DialogTests
    {
        [Fact]
        public void ImageFormScalesAnImageWiderThanTheScreen()
        {
            var screen = Screen.PrimaryScreen.Bounds;
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("n") + ".png");
            using (var bitmap = new Bitmap(screen.Width * 2, screen.Height)) bitmap.Save(file, ImageFormat.Png);
            using (var form = new ImageForm(new Item(7, "JS2612010001", file)))
            {
                Assert.Equal("JS2612010001", form.Text);
                // The bitmap is halved to fit the screen width, keeping its aspect ratio: on a
                // 1920×1080 screen, 3840×1080 becomes 1920×540.
                Assert.Equal(new Size(screen.Width, screen.Height / 2), Stands.Find<PictureBox>(form, "pictureBox1").Image.Size);
            }
        }

        [Fact]
        public void ItemFormEditsTheRegistrationInPlace()
        {
            var item = new RfidMultiForm.Item("E280", "label", "old.exe", "a.txt", "b.txt");
            using (var form = new ItemForm(item))
            {
                form.Show();
                // The options are shown joined by a tab and split on tabs back into the array when
                // OK is clicked.
                Assert.Equal("a.txt\tb.txt", Stands.Find<TextBox>(form, "textBoxOption").Text);
                Stands.Find<TextBox>(form, "textBoxName").Text = "printer";
                Stands.Find<TextBox>(form, "textBoxOption").Text = "c.txt\td.txt";
                Stands.Find<Button>(form, "buttonOK").PerformClick();
            }
            // The item passed in is changed in place, so its fields still hold the edits after the
            // form is disposed.
            Assert.Equal("printer", item.name);
            Assert.Equal(new[] { "c.txt", "d.txt" }, item.options);
        }
    }
}
