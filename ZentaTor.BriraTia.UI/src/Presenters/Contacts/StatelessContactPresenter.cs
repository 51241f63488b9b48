/*
 * Stores a contact presenter's view height in a field and reports each change as a signed delta
 * through the view-updated event; subclasses set it, and the sealed getter returns it.
 */
using System;
using System.Windows;

using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.UI.Controls.VirtualGridView;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
    public abstract class StatelessContactPresenter : ContactPresenterBase {
        private Int32 _viewHeight;

        protected void OnSetViewHeight( Int32 new_height ) {
            if ( new_height != _viewHeight ) {
                Int32 old_height = _viewHeight;
                _viewHeight = new_height;
                // The delta is new minus old, so going from 20 to 32 reports +12, and View is
                // passed as both arguments.
                FireViewUpdatedEvent( new GuiVirtualizableStateChangedEventArgs( new_height - old_height, View, View ) );
            }
        }

        protected sealed override Int32 OnGetViewHeight() {
            return _viewHeight;
        }

        public StatelessContactPresenter( IContact contact, Host.IPhoneStarHost model ) : base( contact, model ) { }
    } // class StatelessContactPresenter

} // namespace ZentaTor.BriraTia.UI.Presenters.Contacts
