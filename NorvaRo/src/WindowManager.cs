/*
 * Tracks open windows in a dictionary keyed by WindowItem. Show either builds a certificate window
 * through the callback, registers it and watches its Closing event, or brings the existing one
 * forward. Closing a window runs the close handler stored on its key, then drops the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Garrora.ControlLibrary.Window;


namespace NorvaRo
{
	public class WindowManager
	{
		// FIELDS

		public delegate void CertificateWindowCloseEventHandler();

		public enum WindowType
		{
			Certificate = 0,
			Settings = 1,
		}

		/// <summary>
		/// Keys carry a close handler, but Equals ignores it, so a fresh key with the same ID and
		/// type finds the stored entry.
		/// </summary>
		public Dictionary<WindowItem, Window> ActiveWindows = new Dictionary<WindowItem, Window>();

		private void Add(IGarroraWindow w)
		{
			WindowItem newItem = new WindowItem { Type = w.ItemType, ItemID = w.ItemID };

			if (!this.ActiveWindows.ContainsKey(newItem))
			{
				this.ActiveWindows.Add(newItem, (Window)w);
			}
		}

		private void Remove(IGarroraWindow w)
		{
			WindowItem removeItem = new WindowItem { Type = w.ItemType, ItemID = w.ItemID };

			// The search matches on ItemID alone because the handler lives on the stored key, not
			// on the fresh key built above. Only the first match runs its handler.
			foreach (KeyValuePair<WindowItem, Window> item in ActiveWindows)
			{
				if (item.Key.ItemID == removeItem.ItemID)
				{
					//call the close handler if there is one
					CertificateWindowCloseEventHandler handler = item.Key.closeHandler;
					if (handler != null)
					{
                        handler();
					}
                    break;
				}
			}

			if (this.ActiveWindows.ContainsKey(removeItem))
			{
				this.ActiveWindows.Remove(removeItem);
			}
		}

		public void Show(Garrora.CertificateBuilder.Core.Certificate certificate, Garrora.Data.TCertificateData certificateData, Garrora.Data.TVerifiedTemplate certificateSchema,
						CertificateWindowCloseEventHandler cloaseHandler, Func<Garrora.CertificateBuilder.Core.Certificate, Garrora.Data.TCertificateData, Garrora.Data.TVerifiedTemplate, Window> createCertWindowCallback)
		{
			// A repeat Show for an ID that is already open reuses the window and ignores the new
			// handler and callback.
			WindowItem newItem = new WindowItem { Type = GarroraBaseWindow.eWindowType.Certificate, ItemID = certificateData.ID, closeHandler = cloaseHandler };
			if (!this.ActiveWindows.ContainsKey(newItem))
			{
				Window baseCert = createCertWindowCallback.Invoke(certificate, certificateData, certificateSchema);
				baseCert.Closing += BaseCert_Closing;

				this.ActiveWindows.Add(newItem, baseCert);
				baseCert.Show();
			}
			else
			{
				Window win = this.ActiveWindows[newItem];
				win.Show();
				win.Activate();
				win.BringIntoView();
			}
		}	

		private void BaseCert_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (sender is Window)
			{
				Remove(sender as IGarroraWindow);
				((Window)sender).Closing -= BaseCert_Closing;
			}
		}

		// METHODS

		private void Close(Window w)
		{
			Remove(w as IGarroraWindow);
			w.Close();
		}

		public bool CloseAll()
		{
			// Walks backwards by index because each Close removes its entry. The Closing event
			// then calls Remove again, which finds nothing, so each handler runs once.
			for (int idx = this.ActiveWindows.Count - 1; idx >= 0; idx--)
			{
				KeyValuePair<WindowItem, Window> item = this.ActiveWindows.ElementAt(idx);
				this.Close(item.Value);
			}
			return true;
		}

		public bool IsOpen(int iD)
		{
			for (int idx = this.ActiveWindows.Count - 1; idx >= 0; idx--)
			{
				KeyValuePair<WindowItem, Window> item = this.ActiveWindows.ElementAt(idx);

				if (item.Key.ItemID == iD)
				{
					return true;
				}
			}
			return false;
		}
	}

	public class WindowItem
	{
		public int ItemID { get; set; }

		public GarroraBaseWindow.eWindowType Type { get; set; }

		public WindowManager.CertificateWindowCloseEventHandler closeHandler { get; set; }

		public override bool Equals(object obj)
		{
			WindowItem item = (WindowItem)obj;
			return (item.ItemID == this.ItemID && item.Type == this.Type);
		}

		public override int GetHashCode()
		{
			// Hashing by ID alone agrees with Equals, since equal items share an ID.
			return ItemID;
		}
	}

}
