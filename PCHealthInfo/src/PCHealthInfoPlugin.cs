/*
 * Hosts the PC health data-transfer page in the plugin container and keeps the user's three-state
 * transfer decision: true, false, or null for not yet decided. Init aborts unless the health
 * monitor is active; it then loads the stored decision and, if none exists, also requires the
 * transfer feature to be on, before building the page and a background worker. Start runs the
 * worker, whose completion warns the user if no decision exists, updates the tab image and reports
 * the plugin ready. The page writes the decision through HealthDataTransfer, and Save stores it as
 * 0, 1 or 2.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using libTMachInfo;
using PluginLib;
using PCHealthInfo.Properties;

namespace PCHealthInfo {
	public class PCHealthInfoPlugin : Plugin {

		private static TraceSource tsTracer = new TraceSource( "PCHealthInfo.PCHealthInfoPlugin" );
		private const uint N_UI_PAGES = 1;

		//constants
		private const string S_SETTINGS = "Settings";
		/// <summary>
		/// Settings key under which Save and LoadPersistData keep the decision, encoded as 0 for
		/// undecided, 1 for false and 2 for true.
		/// </summary>
		private const string S_AGREEMENT_ACCEPTED = "HealthDataTransfer";

		#region Member Variables
		private BackgroundWorker m_bgwPrimaryWorker;
		/// <summary>
		/// Null means undecided; it drives the attention tab image and the warning message. The
		/// initial false is replaced by LoadPersistData during Init.
		/// </summary>
		private Nullable<bool> m_bHealthDataTransfer = false;
		#endregion

		#region Properties
		public Nullable<bool> HealthDataTransfer {
			get { return m_bHealthDataTransfer; }
			set { m_bHealthDataTransfer = value; }
		}

		/// <summary>
		/// Valid only after Init has filled m_apipPages.
		/// </summary>
		private HomePage Home {
			get { return (HomePage)m_apipPages[0]; }
		}
		#endregion

		#region Constructors
		public PCHealthInfoPlugin() : base() {
			tsTracer.TraceInformation( "[PCHealthInfoPlugin] ==>" );

			m_nDisplayOrder = 300;
			m_sCaption = Resources.PluginCaption;
			m_sName = "pchealthinfo";

			m_bmTabImage = Resources.PCHM;

			tsTracer.TraceInformation( "[PCHealthInfoPlugin] <==" );
		}
		#endregion

		public override UInt32 Init( IPluginContainer picContainerApp ) {
			tsTracer.TraceInformation( "[Init] ==> picContainerApp [{0}]" , picContainerApp );

			UInt32 nRC = 0;

			try {
				InitStateCheck();

				//Check to see if PC Health is in fact enabled
				if(!PCHealthEnabled()){
					throw new Exception( "PC Health Monitor is not enabled...aborting init." );
				}

				LoadPersistData();

				// The transfer feature is checked only for users who have not decided yet; a
				// stored true or false lets Init continue even when the feature is off.
				if( !m_bHealthDataTransfer.HasValue && !PCHealthTxEnabled()) {
					throw new Exception( "PC Health Monitor transfer feature is not enabled...aborting init." );
				}

				m_apipPages = new PluginPage[ N_UI_PAGES ];
				m_apipPages[0] = new HomePage( this );

				nRC = base.Init( picContainerApp );

				// The worker is created last, so any earlier abort leaves it null; Start and Stop
				// then hit a null reference, which their general catch turns into Failure.
				m_bgwPrimaryWorker = new BackgroundWorker();
				m_bgwPrimaryWorker.WorkerSupportsCancellation = true;
				m_bgwPrimaryWorker.DoWork += new DoWorkEventHandler( this.PrimaryWorker );
				m_bgwPrimaryWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( PrimaryWorkerCompleted );
			} catch( PluginException pex ) {
				tsTracer.TraceEvent( TraceEventType.Error , 0 , "{0}" , pex );
				nRC = (uint)pex.Code;
			} catch( Exception ex ) {
				tsTracer.TraceEvent( TraceEventType.Error , 0 , "{0}" , ex );
				nRC = (uint)UIComponentReturnCode.Failure;
			}

			tsTracer.TraceInformation( "[Init] <== nRC [{0}]" , nRC );
			return nRC;
		}

		#region BackgroundWorker Functions

		/// <summary>
		/// Does no work; its only effect is that RunWorkerCompleted fires afterwards, which is
		/// where the plugin finishes starting.
		/// </summary>
		private void PrimaryWorker( object oSender , DoWorkEventArgs args ) {

			tsTracer.TraceInformation( "[PrimaryWorker] ==>" );

			tsTracer.TraceInformation( "[PrimaryWorker] <==" );
		}

		public void SetTabImage() {
			tsTracer.TraceInformation( "[SetTabImage] ==> m_bHealthDataTransfer [{0}]" , m_bHealthDataTransfer );

			// Shows the attention image while the decision is null and the normal image once true
			// or false is chosen; the container is given the image on each call.
			m_bmTabImage = m_bHealthDataTransfer.HasValue ? Resources.PCHM : Resources.PCHM_attention;
			m_picContainerApp.SetTabImage( this , m_bmTabImage );

			tsTracer.TraceInformation( "[SetTabImage] <==" );
		}

		private void PrimaryWorkerCompleted( object oSender , RunWorkerCompletedEventArgs args ) {

			tsTracer.TraceInformation( "[PrimaryWorkerCompleted] ==>" );

			// Warns only while the decision is undecided; a user who chose either way sees no
			// message.
			if( !m_bHealthDataTransfer.HasValue ) {
				string sMessage = Resources.AgreementNotAccepted;
				tsTracer.TraceInformation( "Sending user message [{0}]" , sMessage );
				m_picContainerApp.ShowUserMessage( this , Resources.PluginCaption , sMessage , UserMessageFlags.OK , SeverityLevel.Warning );
			}

			SetTabImage();
			          
			m_picContainerApp.PluginReady( this );

			tsTracer.TraceInformation( "[PrimaryWorkerCompleted] <==" );
		}
		#endregion

		/// <summary>
		/// Exceptions from CMachInfo are logged as warnings and count as disabled, so a failed
		/// check aborts Init for undecided users.
		/// </summary>
		private bool PCHealthTxEnabled() {
			tsTracer.TraceInformation( "[PCHealthTxEnabled] ==>" );

			bool bEnabled = false;
			try {
				CMachInfo oCMI = new CMachInfo();
				oCMI.GetHealthTxEnabled( ref bEnabled );
			} catch( Exception ex ) {
				tsTracer.TraceEvent( TraceEventType.Warning , 0 , "Exception thrown [{0}]" , ex.Message );
			}

			tsTracer.TraceInformation( "[PCHealthTxEnabled] <== bEnabled [{0}]" , bEnabled );
			return bEnabled;
		}

		private bool PCHealthEnabled() {
			tsTracer.TraceInformation( "[PCHealthEnabled] ==>" );

			int nProperty = 0;
			CMachInfo oCMI = new CMachInfo();
			oCMI.ReadRegistry( ref nProperty , @"HKLM\Software\Solvimex\TPHM" , "Active" );

			// Only a registry value of exactly 2 counts as enabled; 0, the starting value, or any
			// other value does not.
			bool bEnabled = nProperty == 2;

			tsTracer.TraceInformation( "[PCHealthEnabled] <== bEnabled [{0}]" , bEnabled );
			return bEnabled;
		}
			
		private void LoadPersistData() {
			tsTracer.TraceInformation( "[LoadPersistData] ==>" );

			int nProperty = 0;
			base.ReadProperty( S_SETTINGS , S_AGREEMENT_ACCEPTED , ref nProperty );

			// Any stored value other than 1 or 2 loads as null, including the 0 that Save writes
			// for an undecided user. For example, a stored 2 loads as true.
			m_bHealthDataTransfer = null;
			if(nProperty == 1) {
				m_bHealthDataTransfer = false;
			} else if(nProperty == 2) {
				m_bHealthDataTransfer = true;
			}

			tsTracer.TraceInformation( "[LoadPersistData] m_bHealthDataTransfer [{0}]<==" , m_bHealthDataTransfer );
		}

		/// <summary>
		/// Always reports zero active items.
		/// </summary>
		public override UInt32 GetActiveItemCount() {
			tsTracer.TraceInformation( "[GetActiveItemCount] ==>" );

			UInt32 nActiveItemCount = 0;

			tsTracer.TraceInformation( "[GetActiveItemCount] <== nActiveItemCount [{0}]" , nActiveItemCount );
			return nActiveItemCount;
		}

		/// <summary>
		/// Logs the server data, ignores it and returns 0.
		/// </summary>
		public override UInt32 ProcessServerData( string sServerData ) {
			tsTracer.TraceInformation( "[ProcessServerData] ==> sServerData [{0}]" , sServerData );

			UInt32 nRC = 0;

			tsTracer.TraceInformation( "[ProcessServerData] <==" );
			return nRC;
		}

		public override UInt32 Start() {
			tsTracer.TraceInformation( "[Start] ==>" );

			UInt32 nRC = 0;

			try {
				nRC = base.Start();
				//Make sure our worker thread isn't already running...
				if( m_bgwPrimaryWorker.IsBusy ) {
					tsTracer.TraceEvent( TraceEventType.Warning , 0 , "Background worker thread is already running!" );
					nRC = (uint)UIComponentReturnCode.Busy;
				} else {
					tsTracer.TraceInformation( "Starting background worker thread..." );
					m_bgwPrimaryWorker.RunWorkerAsync();
				}
			} catch( PluginException pex ) {
				tsTracer.TraceEvent( TraceEventType.Warning , 0 , "{0}" , pex );
				nRC = (uint)pex.Code;
			} catch( Exception ex ) {
				tsTracer.TraceEvent( TraceEventType.Error , 0 , "{0}" , ex );
				nRC = (uint)UIComponentReturnCode.Failure;
			}

			tsTracer.TraceInformation( "[Start] <== nRC [{0}]" , nRC );
			return nRC;
		}

		public override UInt32 Save() {
			tsTracer.TraceInformation( "[Save] ==>" );

			UInt32 nRC = 0;

			try {
				int nValue = 0;
				// For example, true writes 2, false writes 1 and null writes 0, which
				// LoadPersistData maps back to the same three states.
				if( m_bHealthDataTransfer.HasValue ) {
					nValue = m_bHealthDataTransfer.Value ? 2 : 1;
				}

				base.WriteProperty( S_SETTINGS , S_AGREEMENT_ACCEPTED , nValue );
				nRC = base.Save();
			} catch( PluginException pex ) {
				tsTracer.TraceEvent( TraceEventType.Error , 0 , "{0}" , pex );
				nRC = (uint)pex.Code;
			} catch( Exception ex ) {
				tsTracer.TraceEvent( TraceEventType.Error , 0 , "{0}" , ex );
				nRC = (uint)UIComponentReturnCode.Failure;
			}

			tsTracer.TraceInformation( "[Save] <== nRC [{0}]" , nRC );
			return nRC;
		}

		public override UInt32 Stop() {
			tsTracer.TraceInformation( "[Stop] ==>" );

			UInt32 nRC = 0;

			try {
				nRC = base.Stop();
				// CancelAsync only sets CancellationPending; PrimaryWorker never reads it, and
				// RunWorkerCompleted still fires when the worker ends.
				if( m_bgwPrimaryWorker.IsBusy ) {
					tsTracer.TraceInformation( "m_bgwPrimaryWorker is active, cancelling..." );
					m_bgwPrimaryWorker.CancelAsync();
				}
			} catch( PluginException pex ) {
				tsTracer.TraceEvent( TraceEventType.Warning , 0 , "{0}" , pex );
				nRC = (uint)pex.Code;
			} catch( Exception ex ) {
				tsTracer.TraceEvent( TraceEventType.Error , 0 , "{0}" , ex );
				nRC = (uint)UIComponentReturnCode.Failure;
			}

			tsTracer.TraceInformation( "[Stop] <== nRC [{0}]" , nRC );
			return nRC;
		}
	}
}
