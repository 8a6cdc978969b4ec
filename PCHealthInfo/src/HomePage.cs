/*
 * Shows the plugin's single page, where the user decides whether health data may be transferred,
 * and displays the region's access agreement. Init copies the plugin's three-state
 * HealthDataTransfer value into the radio buttons. It then reads Region and TSSOOBEActivated from
 * the container, relabels the controls and fills the agreement text; both of those steps depend on
 * the two fields, so the fields must be read first. The radio button handlers write the choice
 * back into the plugin and refresh its tab image, and the plugin's own Save persists the value.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using PluginLib;
using PCHealthInfo.Properties;

namespace PCHealthInfo {
	public partial class HomePage : PluginPage {

		//for debugging
		private static TraceSource tsTracer = new TraceSource( "PCHealthInfo.HomePage" );

		/// <summary>
		/// Parent plugin, cast once in the constructor; holds the shared HealthDataTransfer value
		/// that the handlers update.
		/// </summary>
		PCHealthInfoPlugin m_piPCHealthInfo;

		/// <summary>
		/// Region code from the container; selects which agreement text is shown.
		/// </summary>
		private string m_sRegion;
		/// <summary>
		/// Selects the OE labels and the OE agreement variants; parsed from the container in Init.
		/// </summary>
		private bool m_bTSSOOBEActivated;

		public HomePage() {
			// The parent plugin stays null on this path, so a page built this way cannot run Init
			// or the handlers.
			tsTracer.TraceEvent( TraceEventType.Error, 0, "[HomePage] Empty class constructor should not be used!" );

			InitializeComponent();
		}

		public HomePage(PluginLib.Plugin piParent)
			: base(piParent) {

			tsTracer.TraceInformation( "[HomePage] ==>" );

			// The cast throws InvalidCastException if the parent is not a PCHealthInfoPlugin.
			m_piPCHealthInfo = (PCHealthInfoPlugin)piParent;
			m_sCaption = Resources.HomePageCaption;
			m_sPageName = "pchealthinfo.home";
			
			InitializeComponent();

			tsTracer.TraceInformation( "[HomePage] <==" );
		}

		public override uint Init( IPluginContainer picContainerApp ) {
			tsTracer.TraceInformation( "[Init] ==>" );
			
			uint nRC = base.Init( picContainerApp );

			//Initialize the radio buttons based on the bHealthDataTransfer value
			Nullable<bool> bHealthDataTransfer = m_piPCHealthInfo.HealthDataTransfer;
			// Once a decision exists, Ask me later is disabled, so the user can only switch
			// between enable and disable; with no decision, Ask me later is preselected. Setting
			// Checked here can raise the CheckedChanged handlers below.
			if(bHealthDataTransfer.HasValue){
				m_rbEnableDataTx.Checked = m_piPCHealthInfo.HealthDataTransfer.Value;
				m_rbDisableDataTx.Checked = !m_rbEnableDataTx.Checked;
				m_rbAskMeLater.Enabled = false;
			}else {
				m_rbAskMeLater.Checked = true;
			}

			ConfigureAgreementDependentControls();

			m_sRegion = m_picContainerApp.GetProperty( "Region" );
			string sTSSOOBEActivated = m_picContainerApp.GetProperty( "TSSOOBEActivated" );
			
			// bool.Parse accepts only True or False, ignoring case and surrounding whitespace; a
			// null value throws ArgumentNullException, other text throws FormatException, and Init
			// catches neither.
			m_bTSSOOBEActivated = bool.Parse( sTSSOOBEActivated );
			OverlayControlLabels();
			
			m_tbAgreement.Text = GetAccessAgreement();

			tsTracer.TraceInformation( "[Init] <== nRC [{0}]" , nRC );
			return nRC;
		}
		
		private void OverlayControlLabels() {
			tsTracer.TraceInformation( "[OverlayControlLabels ==> m_bTSSOOBEActivated [{0}]" , m_bTSSOOBEActivated );

			//Overlay with OE labels if we previously found TSS active
			if( m_bTSSOOBEActivated ) {
				m_lblHeader.Text = Resources.HomePage_m_lblHeader_OE;
				m_gbDataTx.Text = Resources.HomePage_m_gbDataTx_OE;
				m_rbEnableDataTx.Text = Resources.HomePage_m_rbEnableDataTx_OE;
				m_rbDisableDataTx.Text = Resources.HomePage_m_rbDisableDataTx_OE;
			}

			tsTracer.TraceInformation( "[OverlayControlLabels <==" );
		}

		/// <summary>
		/// Turns any failure of the selection into an empty string, so an unknown region leaves the
		/// agreement box blank instead of aborting Init.
		/// </summary>
		private string GetAccessAgreement() {
			string sAccessAgreement = "";

			try {
				sAccessAgreement = SelectAccessAgreement();
			} catch( Exception ex ) {
				tsTracer.TraceEvent( TraceEventType.Error , 0 , "[GetAccessAgreement] Exception: {0}" , ex.Message );
			}

			return sAccessAgreement;
		}

		private string SelectAccessAgreement() {
			//Grab the correct agreement
			string sAccessAgreement = "";

			// Only TAIS and TRO have separate OE agreements; the other listed regions get one text
			// whatever m_bTSSOOBEActivated is. Any other value, null included, reaches default and
			// throws.
			switch( m_sRegion ) {
				case "TAIS":
					sAccessAgreement = (m_bTSSOOBEActivated) ? Resources.AccessAgreement_TAIS_OE : Resources.AccessAgreement_TAIS;
					break;
				case "TAP":
					sAccessAgreement = Resources.AccessAgreement_TAP;
					break;
				case "TCL":
					sAccessAgreement = Resources.AccessAgreement_TCL;
					break;
				case "TDMK":
					sAccessAgreement = Resources.AccessAgreement_TDMK;
					break;
				case "TIPL":
					sAccessAgreement = Resources.AccessAgreement_TIPL;
					break;
				case "TJPN":
					sAccessAgreement = Resources.AccessAgreement_TJPN;
					break;
				case "TPCS":
					sAccessAgreement = Resources.AccessAgreement_TPCS;
					break;
				case "TRO":
					sAccessAgreement = (m_bTSSOOBEActivated) ? Resources.AccessAgreement_TRO_OE : Resources.AccessAgreement_TRO;
					break;
				case "TSP":
					sAccessAgreement = Resources.AccessAgreement_TSP;
					break;
				default:
					string msgErr = string.Format( "Unsupported region: {0}" , m_sRegion );
					throw new ApplicationException( msgErr );
			}

			return sAccessAgreement;
		}


		/// <summary>
		/// Does nothing and returns 0; the choice is persisted by the plugin's Save.
		/// </summary>
		public override uint Save() {
			tsTracer.TraceInformation( "[Save] ==>" );
			
			uint nRC = 0;

			tsTracer.TraceInformation( "[Save] <== nRC [{0}]" , nRC );
			return nRC;
		}

		public override uint Stop() {
			tsTracer.TraceInformation( "[Stop] ==>" );

			uint nRC = 0;

			tsTracer.TraceInformation( "[Stop] <== nRC [{0}]" , nRC );
			return nRC;
		}

		private void ConfigureAgreementDependentControls() {
			m_piPCHealthInfo.SetTabImage();
		}

		/// <summary>
		/// The three buttons share one group box, so checking one unchecks the others and the
		/// handlers of both changed buttons run. Each handler reads m_rbEnableDataTx, so either one
		/// stores true when enable is chosen and false when disable is.
		/// </summary>
		private void EnableDataTx_CheckedChanged( object sender , EventArgs e ) {
			m_piPCHealthInfo.HealthDataTransfer = m_rbEnableDataTx.Checked;
			ConfigureAgreementDependentControls();
		}

		private void DisableDataTx_CheckedChanged( object sender , EventArgs e ) {
			m_piPCHealthInfo.HealthDataTransfer = m_rbEnableDataTx.Checked;
			ConfigureAgreementDependentControls();
		}

		/// <summary>
		/// Only the newly checked state clears the decision; when this button is being unchecked,
		/// the enable or disable handler supplies the value.
		/// </summary>
		private void AskMeLater_CheckedChanged( object sender , EventArgs e ) {
			if( m_rbAskMeLater.Checked ) {
				m_piPCHealthInfo.HealthDataTransfer = null;
			}
			ConfigureAgreementDependentControls();
		}
	}
}
