using System.Windows.Forms;

namespace Alerts
{
    partial class HomePage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel m_tlpMain;
        private Label m_lblAlertList;
        private LinkLabel m_lblSettings;
        private Button m_btnDelete;
        private Panel m_pnlHeader;
        private WebBrowser m_wbDetails;
        private ListBox m_lbAlerts;
        private Label m_lblAlertTitle;
        private Label m_lblCategory;
        private Label m_lblLastUpdated;
        private Label m_lblFirstPosted;
        private ToolTip m_ttGeneralTips;
        private AlertsPlugin m_piAlerts;
        private FlowLayoutPanel m_flpNotificationLevel;
        private Label m_lblNotificationLevel;
        private Label m_lblNotificationLevelValue;

        private const int N_LBOX_VERT_MARGIN = 2; // applied above and below the item that is drawn in the box
        private static readonly System.Drawing.Color CLR_SOLVIMEX_RED = System.Drawing.Color.FromArgb(204, 0, 0);

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HomePage));
            this.m_tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.m_lblAlertList = new System.Windows.Forms.Label();
            this.m_lblSettings = new System.Windows.Forms.LinkLabel();
            this.m_pnlHeader = new System.Windows.Forms.Panel();
            this.m_lblLastUpdated = new System.Windows.Forms.Label();
            this.m_lblFirstPosted = new System.Windows.Forms.Label();
            this.m_lblCategory = new System.Windows.Forms.Label();
            this.m_lblAlertTitle = new System.Windows.Forms.Label();
            this.m_wbDetails = new System.Windows.Forms.WebBrowser();
            this.m_lbAlerts = new System.Windows.Forms.ListBox();
            this.m_btnDelete = new System.Windows.Forms.Button();
            this.m_flpNotificationLevel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_lblNotificationLevel = new System.Windows.Forms.Label();
            this.m_lblNotificationLevelValue = new System.Windows.Forms.Label();
            this.m_ttGeneralTips = new System.Windows.Forms.ToolTip(this.components);
            this.m_tlpMain.SuspendLayout();
            this.m_pnlHeader.SuspendLayout();
            this.m_flpNotificationLevel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tlpMain
            // 
            resources.ApplyResources(this.m_tlpMain, "m_tlpMain");
            this.m_tlpMain.Controls.Add(this.m_lblAlertList, 0, 0);
            this.m_tlpMain.Controls.Add(this.m_pnlHeader, 0, 3);
            this.m_tlpMain.Controls.Add(this.m_wbDetails, 0, 4);
            this.m_tlpMain.Controls.Add(this.m_lbAlerts, 0, 2);
            this.m_tlpMain.Controls.Add(this.m_btnDelete, 1, 2);
            this.m_tlpMain.Controls.Add(this.m_flpNotificationLevel, 0, 1);
            this.m_tlpMain.Controls.Add(this.m_lblSettings, 1, 1);
            this.m_tlpMain.Name = "m_tlpMain";
            // 
            // m_lblAlertList
            // 
            this.m_lblAlertList.AutoEllipsis = true;
            resources.ApplyResources(this.m_lblAlertList, "m_lblAlertList");
            this.m_tlpMain.SetColumnSpan(this.m_lblAlertList, 2);
            this.m_lblAlertList.Name = "m_lblAlertList";
            // 
            // m_lblSettings
            // 
            this.m_lblSettings.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            resources.ApplyResources(this.m_lblSettings, "m_lblSettings");
            this.m_lblSettings.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(31)))), ((int)(((byte)(32)))));
            this.m_lblSettings.Name = "m_lblSettings";
            this.m_lblSettings.TabStop = true;
            this.m_lblSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Settings_LinkClicked);
            // 
            // m_pnlHeader
            // 
            this.m_pnlHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(223)))), ((int)(((byte)(213)))));
            this.m_pnlHeader.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_tlpMain.SetColumnSpan(this.m_pnlHeader, 2);
            this.m_pnlHeader.Controls.Add(this.m_lblLastUpdated);
            this.m_pnlHeader.Controls.Add(this.m_lblFirstPosted);
            this.m_pnlHeader.Controls.Add(this.m_lblCategory);
            this.m_pnlHeader.Controls.Add(this.m_lblAlertTitle);
            resources.ApplyResources(this.m_pnlHeader, "m_pnlHeader");
            this.m_pnlHeader.Name = "m_pnlHeader";
            // 
            // m_lblLastUpdated
            // 
            resources.ApplyResources(this.m_lblLastUpdated, "m_lblLastUpdated");
            this.m_lblLastUpdated.Name = "m_lblLastUpdated";
            // 
            // m_lblFirstPosted
            // 
            resources.ApplyResources(this.m_lblFirstPosted, "m_lblFirstPosted");
            this.m_lblFirstPosted.Name = "m_lblFirstPosted";
            // 
            // m_lblCategory
            // 
            resources.ApplyResources(this.m_lblCategory, "m_lblCategory");
            this.m_lblCategory.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.m_lblCategory.Name = "m_lblCategory";
            // 
            // m_lblAlertTitle
            // 
            this.m_lblAlertTitle.AutoEllipsis = true;
            resources.ApplyResources(this.m_lblAlertTitle, "m_lblAlertTitle");
            this.m_lblAlertTitle.Name = "m_lblAlertTitle";
            // 
            // m_wbDetails
            // 
            this.m_wbDetails.AllowWebBrowserDrop = false;
            this.m_tlpMain.SetColumnSpan(this.m_wbDetails, 2);
            resources.ApplyResources(this.m_wbDetails, "m_wbDetails");
            this.m_wbDetails.IsWebBrowserContextMenuEnabled = false;
            this.m_wbDetails.MinimumSize = new System.Drawing.Size(15, 16);
            this.m_wbDetails.Name = "m_wbDetails";
            this.m_wbDetails.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.Details_Navigating);
            // 
            // m_lbAlerts
            // 
            resources.ApplyResources(this.m_lbAlerts, "m_lbAlerts");
            this.m_lbAlerts.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_lbAlerts.FormattingEnabled = true;
            this.m_lbAlerts.Name = "m_lbAlerts";
            this.m_lbAlerts.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.Alerts_DrawItem);
            this.m_lbAlerts.SelectedIndexChanged += new System.EventHandler(this.Alerts_SelectedIndexChanged);
            // 
            // m_btnDelete
            // 
            resources.ApplyResources(this.m_btnDelete, "m_btnDelete");
            this.m_btnDelete.Name = "m_btnDelete";
            this.m_ttGeneralTips.SetToolTip(this.m_btnDelete, resources.GetString("m_btnDelete.ToolTip"));
            this.m_btnDelete.UseVisualStyleBackColor = true;
            this.m_btnDelete.Click += new System.EventHandler(this.Delete_Click);
            // 
            // m_flpNotificationLevel
            // 
            this.m_flpNotificationLevel.Controls.Add(this.m_lblNotificationLevel);
            this.m_flpNotificationLevel.Controls.Add(this.m_lblNotificationLevelValue);
            resources.ApplyResources(this.m_flpNotificationLevel, "m_flpNotificationLevel");
            this.m_flpNotificationLevel.Name = "m_flpNotificationLevel";
            // 
            // m_lblNotificationLevel
            // 
            resources.ApplyResources(this.m_lblNotificationLevel, "m_lblNotificationLevel");
            this.m_lblNotificationLevel.Name = "m_lblNotificationLevel";
            // 
            // m_lblNotificationLevelValue
            // 
            resources.ApplyResources(this.m_lblNotificationLevelValue, "m_lblNotificationLevelValue");
            this.m_lblNotificationLevelValue.Name = "m_lblNotificationLevelValue";
            // 
            // HomePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.m_tlpMain);
            this.Name = "HomePage";
            this.m_tlpMain.ResumeLayout(false);
            this.m_tlpMain.PerformLayout();
            this.m_pnlHeader.ResumeLayout(false);
            this.m_pnlHeader.PerformLayout();
            this.m_flpNotificationLevel.ResumeLayout(false);
            this.m_flpNotificationLevel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
