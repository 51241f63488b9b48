using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZentaTor.Localization;
using WF = System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using ZentaTor.BriraTia.UI.Controls;
using ZentaTor.BriraTia.UI.Controls.Panel;
using ZentaTor.BriraTia.UI.Presenters.Panel;
using ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Outlook.Service;
using ZentaTor.BriraTia.Outlook.Contacts;

using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Host;

using ZentaTor.BriraTia.Conf;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Panel
{
	/// <summary>
	/// This class will manage the displaying of the OutlookContact control
	/// in an Outlook addin.
	/// </summary>
	public class OutlookInTouchPanelPresenter
	{
		private OutlookExplorerDictionary<InTouchPanelPresenter> _explorerPanelPresenters = new OutlookExplorerDictionary<InTouchPanelPresenter>();

		private IPhoneStarHost _model;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:OutlookInTouchPanelPresenter"/> class.
		/// </summary>
		/// <param name="model">The model.</param>
		public OutlookInTouchPanelPresenter(IPhoneStarHost model)
		{
			_model = model;
		}

		/// <summary>
		/// Handles a new Explorer
		/// </summary>
		/// <param name="explorer">The explorer.</param>
		public void HandleNewExplorer(Outlook.Explorer explorer)
		{
			// Each Explorer gets one panel; an Explorer already in the dictionary is skipped, so
			// repeated calls do not create a second pane.
			try
			{
				if (!_explorerPanelPresenters.ContainsKey(explorer))
				{
					ILanguage lang = LanguageManager.Instance.CurrentLanguage;
					InTouchPanel inTouchPanel = new InTouchPanel();
					//Force with to avoid the panel appears to expand/contract when clicking the NoClick button
					inTouchPanel.Width = 238;

					// Add the control to the Panel
					PanelContainer pc = new PanelContainer(inTouchPanel);

					// Create Docking Pane
					PanelDock.CreateDocking(explorer, pc);

					//Create the presenter after setting the View to the Panel
					InTouchPanelPresenter presenter = new InTouchPanelPresenter(_model,
																		inTouchPanel);
																		
					_explorerPanelPresenters.Add(explorer, presenter);
				}
			}
			catch (Exception er)
			{
				PanelDock.LogError("Unhandled PanelDock exception: " + er.ToString());
			}
		}

		/// <summary>
		/// Handles an Explorer disposal
		/// </summary>
		/// <param name="explorer">The explorer.</param>
		public void HandleExplorerDisposed(Outlook.Explorer explorer)
		{
			// The indexer throws for an Explorer that was never added, and the presenter is
			// uninitialised before its entry is removed.
			PanelDock.RemoveDocking(explorer);

			InTouchPanelPresenter presenter = _explorerPanelPresenters[explorer];
			presenter.UnInitialize();
			_explorerPanelPresenters.Remove(explorer);
		}

		/// <summary>
		/// Uninitializes this instance.
		/// </summary>
		public void UnInitialize()
		{
			// After this runs, the dictionary is null, so any later HandleNewExplorer or
			// HandleExplorerDisposed call on this instance fails.
			if (_explorerPanelPresenters != null)
			{
				foreach (InTouchPanelPresenter presenter in _explorerPanelPresenters.Values)
				{
					presenter.UnInitialize();
				}
				_explorerPanelPresenters.Clear();
				_explorerPanelPresenters = null;
			}
		}
	}
}
