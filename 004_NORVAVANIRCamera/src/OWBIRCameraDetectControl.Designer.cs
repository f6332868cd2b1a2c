namespace NORVAVAN.IRCamera
{
    partial class OWBIRCameraDetectControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lvIRCameraList = new System.Windows.Forms.ListView();
            this.Address = new System.Windows.Forms.ColumnHeader();
            this.MAC = new System.Windows.Forms.ColumnHeader();
            this.Interface = new System.Windows.Forms.ColumnHeader();
            this.Model = new System.Windows.Forms.ColumnHeader();
            this.SeriesNo = new System.Windows.Forms.ColumnHeader();
            this.Version = new System.Windows.Forms.ColumnHeader();
            this.Prefix = new System.Windows.Forms.ColumnHeader();
            this.Status = new System.Windows.Forms.ColumnHeader();
            this.tIRCameraDetect = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lvIRCameraList
            // 
            this.lvIRCameraList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Address,
            this.MAC,
            this.Interface,
            this.Model,
            this.SeriesNo,
            this.Version,
            this.Prefix,
            this.Status});
            this.lvIRCameraList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvIRCameraList.FullRowSelect = true;
            this.lvIRCameraList.GridLines = true;
            this.lvIRCameraList.HideSelection = false;
            this.lvIRCameraList.Location = new System.Drawing.Point(0, 0);
            this.lvIRCameraList.MultiSelect = false;
            this.lvIRCameraList.Name = "lvIRCameraList";
            this.lvIRCameraList.Size = new System.Drawing.Size(535, 282);
            this.lvIRCameraList.TabIndex = 3;
            this.lvIRCameraList.UseCompatibleStateImageBehavior = false;
            this.lvIRCameraList.View = System.Windows.Forms.View.Details;
            this.lvIRCameraList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvIRCameraList_ColumnClick);
            this.lvIRCameraList.SelectedIndexChanged += new System.EventHandler(this.lvIRCameraList_SelectedIndexChanged);
            this.lvIRCameraList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvIRCameraList_MouseDoubleClick);
            // 
            // Address
            // 
            this.Address.Text = "地址";
            this.Address.Width = 100;
            // 
            // MAC
            // 
            this.MAC.Text = "MAC";
            this.MAC.Width = 150;
            // 
            // Interface
            // 
            this.Interface.Text = "网络接口";
            this.Interface.Width = 100;
            // 
            // Model
            // 
            this.Model.Text = "型号";
            this.Model.Width = 200;
            // 
            // SeriesNo
            // 
            this.SeriesNo.Text = "序列号";
            this.SeriesNo.Width = 100;
            // 
            // Version
            // 
            this.Version.Text = "固件版本";
            this.Version.Width = 150;
            // 
            // Prefix
            // 
            this.Prefix.Text = "";
            this.Prefix.Width = 0;
            // 
            // Status
            // 
            this.Status.Text = "";
            this.Status.Width = 0;
            // 
            // tIRCameraDetect
            // 
            this.tIRCameraDetect.Interval = 10000;
            this.tIRCameraDetect.Tick += new System.EventHandler(this.tIRCameraDetect_Tick);
            // 
            // OWBIRCameraDetectControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.lvIRCameraList);
            this.Name = "OWBIRCameraDetectControl";
            this.Size = new System.Drawing.Size(535, 282);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView lvIRCameraList;
        private System.Windows.Forms.Timer tIRCameraDetect;
        public System.Windows.Forms.ColumnHeader Address;
        public System.Windows.Forms.ColumnHeader SeriesNo;
        public System.Windows.Forms.ColumnHeader Model;
        public System.Windows.Forms.ColumnHeader MAC;
        public System.Windows.Forms.ColumnHeader Version;
        public System.Windows.Forms.ColumnHeader Interface;
        private System.Windows.Forms.ColumnHeader Prefix;
        private System.Windows.Forms.ColumnHeader Status;
    }
}
