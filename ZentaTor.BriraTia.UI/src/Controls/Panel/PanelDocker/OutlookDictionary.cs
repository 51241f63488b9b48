/*
 * Maps Outlook explorer or inspector objects to values, keeping entries in a plain list. Each
 * entry stores the window handle found for its key when it is added. Lookups, removal and
 * duplicate checks all go through GetInternal, which matches an entry by that handle or by key
 * equality. The two subclasses only fix the key type.
 */
using System;
using System.Collections.Generic;

namespace ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker {
	public abstract class OutlookWindowDictionary<TKeyObject, TValue> where TValue : class {
		private List<OutlookWindowIDData> _List;

		/// <summary>
		/// A key already present, by handle or by equality, throws.
		/// </summary>
		public void Add(TKeyObject AKeyObject, TValue AValue) {
			if ( ContainsKey(AKeyObject) ) {
				throw new Exception("Explorer/Inspector already added");
			}

			_List.Add(new OutlookWindowIDData(AKeyObject, AValue));
		}
		/// <summary>
		/// An unknown key gives a null entry, and List.Remove(null) removes nothing.
		/// </summary>
		public void Remove(TKeyObject AKeyObject) {
			IntPtr ID = GetObjectID(AKeyObject);
			OutlookWindowIDData data = GetInternal(AKeyObject, ID);
			_List.Remove(data);
		}

		public TValue this[TKeyObject AKeyObject] {
			get {
				// Throws instead of returning null, so callers should check ContainsKey first.
				TValue result = GetValue(AKeyObject);
				if ( result == null ) {
					throw new Exception("No Outlook.Explorer or Outlook.Inspector key in the dictionary found");
				}
				return  result;
			}
		}

		public int Count {
			get { return _List.Count; }
		}

		public IEnumerable<TValue> Values {
			get {
				foreach ( OutlookWindowIDData idData in _List ) {
					yield return idData.Value;
				}
			}
		}

		public void Clear() {
			_List.Clear();
		}

		private TValue GetValue(TKeyObject AKeyObject) {
			IntPtr ID = GetObjectID(AKeyObject);
			OutlookWindowIDData data = GetInternal(AKeyObject, ID);
			if ( data != null ) {
				return data.Value;
			}
			return default(TValue);
		}

		public bool ContainsKey(TKeyObject AKeyObject) {
			return GetValue(AKeyObject) != null;
		}

		private class OutlookWindowIDData {
			public IntPtr ObjectID { get; private set; }
			public TKeyObject KeyObject { get; private set; }
			public TValue Value { get; private set; }
			public OutlookWindowIDData(TKeyObject AKeyObject, TValue AValue) {
				KeyObject = AKeyObject;
				Value = AValue;
				// The handle is read once here and never refreshed.
				ObjectID = GetObjectID(AKeyObject);
			}
		}

		private OutlookWindowIDData GetInternal(TKeyObject AKeyObject, IntPtr id) {
			return _List.Find(delegate(OutlookWindowIDData key) {
				// A different key object whose handle equals the stored one still matches; with a
				// zero lookup handle only Equals decides.
				if ( id != IntPtr.Zero ) {
					if ( key.ObjectID == id ) {
						return true;
					}
				}
				return key.KeyObject.Equals(AKeyObject);
			});
		}

		private static IntPtr GetObjectID(TKeyObject AKeyObject) {
			IntPtr id = IntPtr.Zero;
			// Any failure leaves IntPtr.Zero, which makes GetInternal fall back to Equals.
			try {
				id = PanelDock.GetOutlookWindow(AKeyObject);
			}
			catch {

			}
			return id;
		}

		protected OutlookWindowDictionary() {
			_List = new List<OutlookWindowIDData>();
		}
	}

	public class OutlookExplorerDictionary<TValue> : OutlookWindowDictionary<global::Microsoft.Office.Interop.Outlook.Explorer, TValue> where TValue : class {
		public OutlookExplorerDictionary() {
		}
	}

	public class OutlookInspectorDictionary<TValue> : OutlookWindowDictionary<global::Microsoft.Office.Interop.Outlook.Inspector, TValue> where TValue : class {
		public OutlookInspectorDictionary() {
		}
	}
}
