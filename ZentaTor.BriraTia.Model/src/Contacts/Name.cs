/*
 * Holds a first name, surname and optional alias, derives a display name from them, and raises
 * Changed when a stored value actually changes. Setters and the AssignFrom overloads compare
 * before writing, so unchanged assignments stay silent. Copying from another Name takes its alias
 * as is. Copying from any other IName keeps an alias only when the source's display name differs
 * from the one its first name and surname would produce.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace ZentaTor.BriraTia.Model.Contacts
{
	public class Name : IName
	{
		private string _Alias;
		private string _FirstName;
		private string _Surname;
		public event EventHandler Changed;

		private void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		public void AssignFrom(Name ASource)
		{
			if (ASource != null)
			{
				// Judged by Equals before copying, so the event fires only if some field differs.
				bool causedChanged = !this.Equals(ASource);
				this._FirstName = ASource.FirstName;
				this._Surname = ASource.Surname;
				this._Alias = ASource._Alias;
				if (causedChanged) OnChanged();
			}
		}

		public void AssignFrom(IName ASource)
		{
			this.AssignFrom(ASource, false);
		}

		public void AssignFrom(IName ASource, bool ASuppressChangedEvent)
		{
			if (ASource != null)
			{
				// Computed before the copy, against this instance's current values.
				bool causedChanged =
					(this._FirstName != ASource.FirstName) ||
					(this._Surname != ASource.Surname) ||
					(this.DisplayName != ASource.DisplayName);
				this._FirstName = ASource.FirstName;
				this._Surname = ASource.Surname;
				this._Alias = String.Empty;
				// Example: a source Ann Lee whose display name is "Ann Lee" leaves the alias
				// empty, since the composed name matches; a display name of "Annie" becomes the
				// alias.
				if (this.DisplayName != ASource.DisplayName)
					this._Alias = ASource.DisplayName;
				if (causedChanged && (!ASuppressChangedEvent))
					OnChanged();
			}
		}

		#region System.Object Members
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			Name n = obj as Name;
			if (n == null) return false;
			return
				(this._FirstName == n._FirstName) &&
				(this._Surname == n._Surname) &&
				(this._Alias == n._Alias);
		}

		/// <summary>
		/// Joins the same three fields that Equals compares, separated by dots, and hashes the
		/// result.
		/// </summary>
		public override int GetHashCode()
		{
			StringBuilder concat = new StringBuilder(this._FirstName);
			concat.Append(".");
			concat.Append(this._Surname);
			concat.Append(".");
			concat.Append(this._Alias);
			return (concat.ToString().GetHashCode());
		}
		#endregion

		#region IName members
		[XmlAttribute()]
		public string Alias
		{
			get
			{
				return this._Alias;
			}
			set
			{
				if (this._Alias != value)
				{
					this._Alias = value;
					OnChanged();
				}
			}
		}

		[XmlAttribute()]
		public string FirstName
		{
			get
			{
				return this._FirstName;
			}
			set
			{
				if (this._FirstName != value)
				{
					this._FirstName = value;
					OnChanged();
				}
			}
		}

		[XmlAttribute()]
		public string Surname
		{
			get
			{
				return this._Surname;
			}
			set
			{
				if (this._Surname != value)
				{
					this._Surname = value;
					OnChanged();
				}
			}
		}

		[XmlAttribute()]
		public string DisplayName
		{
			get
			{
				// Without an alias the display name is first name, a space and surname, or the
				// surname alone when the first name is empty.
				if (String.IsNullOrEmpty(this.Alias))
					return (string.IsNullOrEmpty(this.FirstName) ? "" : this.FirstName + " ") + this.Surname;
				else
					return this.Alias;
			}
		}
		#endregion

		public Name()
			: this(String.Empty, String.Empty, String.Empty)
		{
		}

		public Name(string AFirstName, string ASurname, string AAlias)
			: base()
		{
			this._FirstName = AFirstName;
			this._Surname = ASurname;
			this._Alias = AAlias;
		}

		public Name(IName ASource)
			: this()
		{
			this.AssignFrom(ASource);
		}
	}
}
