using PCHealthInfo.Properties;

namespace PCHealthInfo { 
	partial class HomePage {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing ) {
			if( disposing && (components != null) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HomePage));
			this.m_lblHeader = new System.Windows.Forms.Label();
			this.m_tbAgreement = new System.Windows.Forms.TextBox();
			this.m_rbEnableDataTx = new System.Windows.Forms.RadioButton();
			this.m_rbDisableDataTx = new System.Windows.Forms.RadioButton();
			this.m_rbAskMeLater = new System.Windows.Forms.RadioButton();
			this.m_gbDataTx = new System.Windows.Forms.GroupBox();
			this.m_gbDataTx.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_lblHeader
			// 
			resources.ApplyResources(this.m_lblHeader, "m_lblHeader");
			this.m_lblHeader.Name = "m_lblHeader";
			// 
			// m_tbAgreement
			// 
			resources.ApplyResources(this.m_tbAgreement, "m_tbAgreement");
			this.m_tbAgreement.Name = "m_tbAgreement";
			this.m_tbAgreement.ReadOnly = true;
			this.m_tbAgreement.TabStop = false;
			// 
			// m_rbEnableDataTx
			// 
			resources.ApplyResources(this.m_rbEnableDataTx, "m_rbEnableDataTx");
			this.m_rbEnableDataTx.Name = "m_rbEnableDataTx";
			this.m_rbEnableDataTx.TabStop = true;
			this.m_rbEnableDataTx.UseVisualStyleBackColor = true;
			this.m_rbEnableDataTx.CheckedChanged += new System.EventHandler(this.EnableDataTx_CheckedChanged);
			// 
			// m_rbDisableDataTx
			// 
			resources.ApplyResources(this.m_rbDisableDataTx, "m_rbDisableDataTx");
			this.m_rbDisableDataTx.Name = "m_rbDisableDataTx";
			this.m_rbDisableDataTx.UseVisualStyleBackColor = true;
			this.m_rbDisableDataTx.CheckedChanged += new System.EventHandler(this.DisableDataTx_CheckedChanged);
			// 
			// m_rbAskMeLater
			// 
			resources.ApplyResources(this.m_rbAskMeLater, "m_rbAskMeLater");
			this.m_rbAskMeLater.Name = "m_rbAskMeLater";
			this.m_rbAskMeLater.UseVisualStyleBackColor = true;
			this.m_rbAskMeLater.CheckedChanged += new System.EventHandler(this.AskMeLater_CheckedChanged);
			// 
			// m_gbDataTx
			// 
			resources.ApplyResources(this.m_gbDataTx, "m_gbDataTx");
			this.m_gbDataTx.Controls.Add(this.m_rbEnableDataTx);
			this.m_gbDataTx.Controls.Add(this.m_rbDisableDataTx);
			this.m_gbDataTx.Controls.Add(this.m_rbAskMeLater);
			this.m_gbDataTx.Name = "m_gbDataTx";
			this.m_gbDataTx.TabStop = false;
			// 
			// HomePage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.m_lblHeader);
			this.Controls.Add(this.m_tbAgreement);
			this.Controls.Add(this.m_gbDataTx);
			this.Name = "HomePage";
			this.m_gbDataTx.ResumeLayout(false);
			this.m_gbDataTx.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private System.Windows.Forms.Label m_lblHeader;
		private System.Windows.Forms.TextBox m_tbAgreement;
		private System.Windows.Forms.RadioButton m_rbEnableDataTx;
		private System.Windows.Forms.RadioButton m_rbDisableDataTx;
		private System.Windows.Forms.RadioButton m_rbAskMeLater;
		private System.Windows.Forms.GroupBox m_gbDataTx;
	}
}
