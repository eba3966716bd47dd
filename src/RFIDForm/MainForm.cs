/*
 * A single window ties the settings, the data client and the RFID reader together. On load it
 * reads the settings, picks the data client for the configured user and connects the reader,
 * stopping with a status message at the first failure. Writing fetches the module by barcode on a
 * worker thread, then on the UI thread hands it to DeviceManager and reports the outcome to the
 * data client and the Excel log. Reading shows and reports a tag's module, and discovery toggles a
 * scan that lists distinct EPCs.
 */
using Common;
using Data;
using RFIDForm.Common.Data.Impl;
using RFIDForm.Common.Device;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RFIDForm
{
    public class MainForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelBarcode;
        private System.Windows.Forms.TextBox textBoxBarcode;
        private System.Windows.Forms.Button buttonWrite;
        private System.Windows.Forms.Button buttonRead;
        private System.Windows.Forms.Button buttonDiscovery;
        private System.Windows.Forms.PropertyGrid propertyGridModule;
        private System.Windows.Forms.ListBox listBoxEpc;
        private System.Windows.Forms.Label labelStatus;

        /// <summary>
        /// Set only in MainForm_Load. Its CustomerConfig section goes to UploadExcel with each
        /// written module.
        /// </summary>
        private ConfigModel.Root config;
        /// <summary>
        /// Chosen in MainForm_Load by DataClient.GetInstance. It stays null when the settings fail
        /// to load or the user has no client.
        /// </summary>
        private DataClient dataClient;

        public MainForm()
        {
            InitializeComponent();
        }

        private void ShowMessage(string message)
        {
            labelStatus.Text = message;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                config = Config.Load();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
                return;
            }
            dataClient = DataClient.GetInstance();
            if (dataClient == null)
            {
                ShowMessage($"暂不支持用户【{Config.User}】。");
                return;
            }
            ShowMessage("正在连接设备……");
            DeviceManager.Instance.Connect(() => ShowMessage("设备已连接。"), ex => ShowMessage("设备连接失败：" + ex.Message));
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Both callbacks are empty, so a failed disconnect on close is ignored.
            DeviceManager.Instance.Disconnect(() => { }, ex => { });
        }

        private void buttonWrite_Click(object sender, EventArgs e)
        {
            // The text is read on the UI thread before the task starts, because controls must not
            // be touched from the worker.
            var sn = textBoxBarcode.Text;
            ShowMessage("正在获取组件数据……");
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var module = dataClient.Get(sn);
                    // Only the network fetch runs on the worker. Writing the tag and updating
                    // controls are sent back to the UI thread.
                    ThreadUtils.runOnMainThread(() => WriteTag(module));
                }
                catch (Exception ex)
                {
                    ThreadUtils.runOnMainThread(() => ShowMessage(ex.Message));
                }
            });
        }

        private void WriteTag(ModuleObj module)
        {
            propertyGridModule.SelectedObject = module;
            // On success the data client is told first and the log is written second. An exception
            // from either only sets the status, so a failed log can still follow a recorded write.
            DeviceManager.Instance.WriteTag(module, () =>
            {
                try
                {
                    dataClient.OnWritten(module);
                    new UploadExcel().upload(module, config.CustomerConfig);
                    ShowMessage("已写入。");
                }
                catch (Exception ex)
                {
                    ShowMessage(ex.Message);
                }
            }, ex =>
            {
                dataClient.OnWriteError(module, ex.Message);
                ShowMessage("写入失败：" + ex.Message);
            });
        }

        private void buttonRead_Click(object sender, EventArgs e)
        {
            DeviceManager.Instance.ReadTag(module =>
            {
                propertyGridModule.SelectedObject = module;
                ShowMessage("已读取。");
                try
                {
                    dataClient.OnRead(module);
                }
                catch (Exception ex)
                {
                    ShowMessage(ex.Message);
                }
            }, ex => ShowMessage("读取失败：" + ex.Message));
        }

        private void buttonDiscovery_Click(object sender, EventArgs e)
        {
            // The button toggles: while discovery runs, a click stops it and restores the label.
            if (DeviceManager.isDiscovery)
            {
                DeviceManager.Instance.StopDiscovery();
                buttonDiscovery.Text = "寻卡";
                return;
            }
            // The list is cleared only when a scan starts, so EPCs from every batch accumulate and
            // Contains keeps each one once.
            listBoxEpc.Items.Clear();
            buttonDiscovery.Text = "停止";
            DeviceManager.Instance.StartDiscovery(tags => ThreadUtils.runOnMainThread(() =>
            {
                foreach (var tag in tags)
                {
                    if (!listBoxEpc.Items.Contains(tag.Epc)) listBoxEpc.Items.Add(tag.Epc);
                }
            }), ex =>
            {
                buttonDiscovery.Text = "寻卡";
                ShowMessage("寻卡失败：" + ex.Message);
            });
        }

        private void InitializeComponent()
        {
            this.labelBarcode = new System.Windows.Forms.Label();
            this.textBoxBarcode = new System.Windows.Forms.TextBox();
            this.buttonWrite = new System.Windows.Forms.Button();
            this.buttonRead = new System.Windows.Forms.Button();
            this.buttonDiscovery = new System.Windows.Forms.Button();
            this.propertyGridModule = new System.Windows.Forms.PropertyGrid();
            this.listBoxEpc = new System.Windows.Forms.ListBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelBarcode
            // 
            this.labelBarcode.Location = new System.Drawing.Point(12, 15);
            this.labelBarcode.Name = "labelBarcode";
            this.labelBarcode.Size = new System.Drawing.Size(48, 20);
            this.labelBarcode.Text = "条码：";
            // 
            // textBoxBarcode
            // 
            this.textBoxBarcode.Location = new System.Drawing.Point(60, 12);
            this.textBoxBarcode.Name = "textBoxBarcode";
            this.textBoxBarcode.Size = new System.Drawing.Size(260, 20);
            this.textBoxBarcode.TabIndex = 0;
            // 
            // buttonWrite
            // 
            this.buttonWrite.Location = new System.Drawing.Point(330, 10);
            this.buttonWrite.Name = "buttonWrite";
            this.buttonWrite.Size = new System.Drawing.Size(72, 24);
            this.buttonWrite.TabIndex = 1;
            this.buttonWrite.Text = "写入";
            this.buttonWrite.Click += new System.EventHandler(this.buttonWrite_Click);
            // 
            // buttonRead
            // 
            this.buttonRead.Location = new System.Drawing.Point(410, 10);
            this.buttonRead.Name = "buttonRead";
            this.buttonRead.Size = new System.Drawing.Size(72, 24);
            this.buttonRead.TabIndex = 2;
            this.buttonRead.Text = "读取";
            this.buttonRead.Click += new System.EventHandler(this.buttonRead_Click);
            // 
            // buttonDiscovery
            // 
            this.buttonDiscovery.Location = new System.Drawing.Point(490, 10);
            this.buttonDiscovery.Name = "buttonDiscovery";
            this.buttonDiscovery.Size = new System.Drawing.Size(72, 24);
            this.buttonDiscovery.TabIndex = 3;
            this.buttonDiscovery.Text = "寻卡";
            this.buttonDiscovery.Click += new System.EventHandler(this.buttonDiscovery_Click);
            // 
            // propertyGridModule
            // 
            this.propertyGridModule.Location = new System.Drawing.Point(12, 45);
            this.propertyGridModule.Name = "propertyGridModule";
            this.propertyGridModule.Size = new System.Drawing.Size(400, 320);
            this.propertyGridModule.ToolbarVisible = false;
            // 
            // listBoxEpc
            // 
            this.listBoxEpc.Location = new System.Drawing.Point(420, 45);
            this.listBoxEpc.Name = "listBoxEpc";
            this.listBoxEpc.Size = new System.Drawing.Size(200, 320);
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(12, 375);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(608, 20);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(632, 404);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.labelBarcode, this.textBoxBarcode, this.buttonWrite, this.buttonRead,
                this.buttonDiscovery, this.propertyGridModule, this.listBoxEpc, this.labelStatus});
            this.Name = "MainForm";
            this.Text = "RFID 写入";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
