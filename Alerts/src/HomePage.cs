using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using PrivotixXmlData;
using PluginLib;

using Alerts.Properties;


namespace Alerts
{
    // see http://msdn.microsoft.com/en-us/library/system.windows.forms.webbrowser.aspx

    public partial class HomePage : PluginPage
    {
        /// <summary>
        /// Leaves m_piAlerts null, so only the other constructor yields a page that Init and the
        /// event handlers can use.
        /// </summary>
        public HomePage()
        {
            InitializeComponent();
        }

        public HomePage(Plugin piParent)
            : base(piParent)
        {
            m_piAlerts = (AlertsPlugin)piParent;
            m_sCaption = Resources.HomePageCaption;
            m_sPageName = "alerts.home";

            // The row height set next is derived from the font applied here. For example, a font
            // height of 13.6 rounds up to 14, plus 2 * 2 margin gives 18-pixel rows.
            InitializeComponent();

            // this has to be set after InitializeComponent is called:
            m_lbAlerts.ItemHeight = (int)Math.Ceiling(m_lbAlerts.Font.GetHeight()) + (2 * N_LBOX_VERT_MARGIN);
        }


        #region Pages Members

        /// <summary>
        /// The list starts as the disabled placeholder, and real alerts arrive only through
        /// AlertsChanged.
        /// </summary>
        public override uint Init(IPluginContainer picContainerApp)
        {
            uint ulRetVal = base.Init(picContainerApp);

            ResetUI();

            m_piAlerts.AlertsChanged += new AlertsChangedEventHandler(AlertsChangedHandler);
            m_piAlerts.NotificationLevelChanged += new NotificationLevelChangedEventHandler(NotificationLevelChangedHandler);
            return ulRetVal;
        }

        /// <summary>
        /// Selects the first item in the alerts Listbox, if the Listbox is already populated.
        /// </summary>
        private void SelectFirstItem()
        {
            // Enabled doubles as the "populated" flag. ResetUI clears it, and UpdateUI sets it
            // only after adding at least one alert.
            if (m_lbAlerts.Enabled) // if it has already been populated
            {
                try
                {
                    m_lbAlerts.SelectedIndex = 0;
                }
                catch (Exception) { }
            }
        }

        private void AlertsChangedHandler(object oSender, AlertsChangedEventArgs args)
        {
            // Changes raised by this page itself are skipped because Delete_Click has already
            // updated the list.
            if (oSender != this)
            {
                switch (args.Change)
                {
                    case AlertsChangedEventArgs.ChangeType.N_ALERT_DELETED:
                        this.RemoveAlert(args.Alert);
                        break;
                    case AlertsChangedEventArgs.ChangeType.N_ALERT_UNDELETED:
                        this.AddAlert(args.Alert);
                        break;
                    case AlertsChangedEventArgs.ChangeType.N_SERVER_REFRESH:
                        UpdateUI(m_piAlerts.AlertsList);
                        SelectFirstItem(); // necessary processing after a server refresh
                        break;
                    case AlertsChangedEventArgs.ChangeType.N_ALERTS_MODIFIED:
                        UpdateUIPreserveSelection(m_piAlerts.AlertsList);
                        break;
                    default:
                        // An unknown change type throws back into whoever raised the event.
                        throw new NotSupportedException("Unrecognized AlertsChangedEventArgs.ChangeType! ");
                }
            }
        }

        private void NotificationLevelChangedHandler(object oSender)
        {
            m_lblNotificationLevelValue.Text = m_piAlerts.NotificationLevelAsString;
        }

        public override uint Save()
        {
            uint ulRetVal = 0;
            return ulRetVal;
        }

        public override uint Stop()
        {
            uint ulRetVal = 0;
            // Stopping drops the list back to the placeholder, so nothing shown is kept between
            // runs of the page.
            ResetUI();
            return ulRetVal;
        }

        #endregion Pages Members


        /// <summary>
        /// Resets the UI to a clean base state.
        /// </summary>
        private void ResetUI()
        {
            // The placeholder is a plain string, and drawing, GetActiveAlertCount and
            // GetSelectedAlert all tell it apart from alerts by its type.
            m_lbAlerts.Items.Clear(); // initialize it
            m_lbAlerts.Items.Add(Resources.NoAlertsMsg); // or make a dummy class if someone needs to distinguish this name
            m_lbAlerts.Enabled = false;
            m_btnDelete.Enabled = false;
            DisplayAlertDetails(null);
        }

        /// <summary>
        /// Selects the given alert in the GUI list.
        /// </summary>
        /// <param name="alt"></param>
        public void SelectAlert(Alert alt) // called from the Options page to focus the select the alert that it catalyzed
        {
            m_lbAlerts.SelectedItem = alt;
        }

        /// <summary>
        /// Updates the UI by re-populating the memory-compliment list of alerts.
        /// </summary>
        /// <param name="vcAlerts"></param>
        public void UpdateUI(Dictionary<string, Alert>.ValueCollection vcAlerts) // does not follow the signature of the PluginPage member because we have to be type-specific; alerts are unique to this plugin
        {
            // ResetUI clears the selection and details. The placeholder stays unless at least one
            // alert passes the filter below.
            ResetUI();
            bool bFilled = false;
            m_lbAlerts.BeginUpdate(); // to speed up the stuffing of the box with the events turned off
            foreach (Alert alt in vcAlerts)
            {
                if(alt.DependenciesMet && !alt.Deleted)
                {
                    if (!bFilled) 
                    {
                        m_lbAlerts.Items.Clear();
                        bFilled = true;
                    }
                    m_lbAlerts.Items.Add(alt);
                    m_piAlerts.TrackNewAlerts(alt); // this is only to keep count of the ones with a bold face in the UI
                }
            }
            m_lbAlerts.EndUpdate(); // re-activate events and repaint
            if (bFilled)
            {
                m_lbAlerts.Enabled = true;
            }
        }

        private void UpdateUIPreserveSelection(Dictionary<string, Alert>.ValueCollection vcAlerts)
        {
            // Taken before UpdateUI, since the rebuild clears the selection.
            Alert alt = GetSelectedAlert();
            UpdateUI(vcAlerts);
            if (alt != null)
            {
                SelectAlert(alt);
            }
        }

        private void Settings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.m_picContainerApp.SwitchPlugin(this.m_piAlerts, "alerts.settings"); // note that it doesn't matter who calls SwitchPlugin (in this case this page, not plugin), except that the caller must be in the same C# assembly as the plugin
        }

        private void DrawAlertItem(Alert alt, ListBox lbSender, DrawItemEventArgs args) 
        {
            // Painting a selected row is what marks its alert as viewed.
            if ((args.State & DrawItemState.Selected) != 0)
            {
                alt.Viewed = true;
            }

            // draw icon
            Bitmap newspaperBmp;
            if (alt.Critical)
            {
                newspaperBmp = Resources.Newspaper_16x16;
            }
            else
            {
                newspaperBmp = Resources.Newspaper_16x16bw;
            }
            ImageAttributes imgAttr = new ImageAttributes();
            // The top-left pixel's color is drawn transparent, so the icon's corner color must be
            // its background.
            Color colorKey = newspaperBmp.GetPixel(0, 0); // assuming that anyone's using a reddish/pinkish button; I don't know how to access the button's color directly
            imgAttr.SetColorKey(colorKey, colorKey);
            // Centers the icon vertically. For example, an 18-pixel row and a 16-pixel icon give a
            // 1-pixel margin.
            int nImgVertMargin = (lbSender.ItemHeight - newspaperBmp.Size.Height) / 2;
            Rectangle rectImageBounds = new Rectangle(args.Bounds.X + 3, args.Bounds.Y + nImgVertMargin, newspaperBmp.Size.Width, newspaperBmp.Size.Height);

            args.Graphics.DrawImage(newspaperBmp, rectImageBounds, 0, 0, newspaperBmp.Width, newspaperBmp.Height, GraphicsUnit.Pixel, imgAttr);
            imgAttr.Dispose();

            // draw the text
            RectangleF rectTextBounds = new RectangleF(args.Bounds.Left + 25, args.Bounds.Top + N_LBOX_VERT_MARGIN, args.Bounds.Width - 25, args.Bounds.Height - N_LBOX_VERT_MARGIN);
            Color clrTextColor = args.ForeColor;
            // Selected rows keep the highlight text color so red does not clash with the selection
            // background.
            if (alt.Critical &&
                (args.State & DrawItemState.Selected) != DrawItemState.Selected)
            {
                clrTextColor = CLR_SOLVIMEX_RED;
            }
            using (SolidBrush brushText = new SolidBrush(clrTextColor))
            {
                args.Graphics.DrawString(alt.ToString(), this.Font, brushText, rectTextBounds);
            }
        }

        private void Alerts_DrawItem(object sender, DrawItemEventArgs args)
        {
            // Background is painted before the early returns so every row, including index -1,
            // gets cleared.
            args.DrawBackground();
            if (args.Index < 0) // unfortunately this happens emperically (the index is -1; you never really know)
            {
                return;
            }
            Graphics g = args.Graphics;
            ListBox lbAlertBox = (ListBox)sender;
            Alert alt = lbAlertBox.Items[args.Index] as Alert;
            // A non-Alert item is the placeholder string, drawn plainly without an icon.
            if (alt == null) // cast alert failed
            {
                object itemValue = lbAlertBox.Items[args.Index];
                using (SolidBrush brushText = new SolidBrush(args.ForeColor))
                {
                    g.DrawString(itemValue.ToString(), this.Font, brushText, args.Bounds);
                }
                return;
            }

            DrawAlertItem(alt, lbAlertBox, args);
        }

        private void Alerts_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox lbSender = (ListBox)sender;

            bool bNewSelectionValid = (lbSender.SelectedIndex > -1); // else it's -1
            m_btnDelete.Enabled = bNewSelectionValid;

            Alert alt = GetSelectedAlert();
            DisplayAlertDetails(alt);
        }

        private void DisplayAlertDetails(Alert alt)
        {
            if (alt == null)
            {
                m_lblAlertTitle.Text = Resources.NoAlertSelectedMsg;
                m_lblCategory.Text = "";
                m_lblFirstPosted.Text = "";
                m_lblLastUpdated.Text = "";
                m_wbDetails.DocumentText = "";
                return;
            }

            m_lblAlertTitle.Text = alt.Name;
            m_lblCategory.Text = alt.Critical ? Resources.CriticalAlertMsg : "";

            string sDate;
            // Dates use the current culture's short date format, and a missing date leaves the
            // label empty.
            sDate = alt.Posted != null ? Resources.FirstPostedLbl + " " + alt.Posted.Value.ToShortDateString() : "";
            m_lblFirstPosted.Text = sDate;

            sDate = alt.Updated != null ? Resources.LastUpdatedLbl + " " + alt.Updated.Value.ToShortDateString() : "";
            m_lblLastUpdated.Text = sDate;

            // Setting DocumentText navigates to about:blank, which Details_Navigating lets
            // through.
            m_wbDetails.DocumentText = alt.HtmlDesc;
        }

        /// <summary>
        /// Adds the alert and selects it in the UI.
        /// </summary>
        /// <param name="alt"></param>
        private void AddAlert(Alert alt) {
            // Rebuilding the whole list keeps its order the same as AlertsList.
            this.UpdateUI(m_piAlerts.AlertsList); // cheap and quick and reliable method for inserting items correctly into a list
            m_lbAlerts.SelectedItem = alt; 
        }

        /// <summary>
        /// Removes the alert from the UI but not from memory.
        /// </summary>
        /// <param name="alt"></param>
        private void RemoveAlert(Alert alt) 
        {
            m_lbAlerts.Items.Remove(alt);
            // Restores the placeholder and disabled state once the last alert is gone.
            if (m_lbAlerts.Items.Count == 0) // we deleted the last one
            {
                ResetUI();
            }
        }

        private void Delete_Click(object sender, EventArgs e)
        {
            Alert alt = GetSelectedAlert();
            // The index is read before the delete so the neighbouring alert can be selected
            // afterwards.
            int nSelectionIndex = m_lbAlerts.SelectedIndex;
            // Passing this as sender makes AlertsChangedHandler ignore the resulting event.
            m_piAlerts.DeleteAlert(this, alt, true);
            m_lbAlerts.Items.RemoveAt(nSelectionIndex);

            int cAlertsRemaining = m_lbAlerts.Items.Count;
            if (cAlertsRemaining > 0)
            {
                // Keeps the same position, or falls back to the new last one. For example,
                // deleting index 4 of 5 alerts selects index 3.
                m_lbAlerts.SelectedIndex = Math.Min(nSelectionIndex, cAlertsRemaining - 1);
            }
            else
            {
                ResetUI();
            }
        }

        /// <summary>
        /// Considers the case when there is one alert with an empty Listbox.
        /// </summary>
        /// <returns></returns>
        internal uint GetActiveAlertCount()
        {
            uint cAlerts = (uint)m_lbAlerts.Items.Count;
            // A single string item is the placeholder, counted as zero alerts.
            if(cAlerts == 1) // this implies there could be a "no alerts" message
            {
                object oFirstItem = m_lbAlerts.Items[0];
                if (oFirstItem is string) // and it is a "no alerts" message
                {
                    cAlerts = 0; // it's a message, not a valid item
                }
            }
            return cAlerts;
        }

        private Alert GetSelectedAlert()
        {
            Alert alt = null;
            try
            {
                // Index -1 and the placeholder string both throw here, and either case returns
                // null.
                alt = (Alert)(m_lbAlerts.Items[m_lbAlerts.SelectedIndex]);
            }
            catch(Exception) { }
            return alt;
        }

        private void Details_Navigating(object sender, WebBrowserNavigatingEventArgs args)
        {
            string sUrl = args.Url.ToString(); // trouble, if Url is null and tries to call ToString
            // about:blank is the page's own content load. Every other navigation is cancelled and,
            // if its scheme is allowed, handed to the shell.
            if (sUrl != "about:blank")
            {
                args.Cancel = true; // prevent the browser from trying to open the URL. i.e. stop it from doing it's built-in func.
                string sScheme = args.Url.Scheme;
                if (sScheme != Uri.UriSchemeHttp && sScheme != Uri.UriSchemeHttps && sScheme != Uri.UriSchemeMailto)
                {
                    return; // only web and mail links are handed to the shell
                }
                try
                {
                    ProcessStartInfo processInfo = new ProcessStartInfo();
                    // Shell execution is what lets a URL stand in as FileName and open in the
                    // default browser or mail handler.
                    processInfo.UseShellExecute = true; // allows a "dumb terminal" to load the DLL assembly for this plugin
                    processInfo.FileName = sUrl; // calls the user's default browser with the URL addr (if "Open with" is e.g. "Internet Explorer"); must kill the process if we want to keep focus (e.g. if we're in kiosk mode)
                    Process.Start(processInfo);
                }
                catch (Exception ex)
                {
                    // Launch failures are reported to the user instead of propagating out of the
                    // browser event.
                    MessageBox.Show(ex.Message, Resources.PluginCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private static System.Diagnostics.TraceSource tsTracer = new System.Diagnostics.TraceSource("Alerts.HomePage");

    }
}
