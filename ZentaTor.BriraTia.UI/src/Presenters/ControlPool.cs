using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZentaTor.BriraTia.UI.Error;
using ZentaTor.BriraTia.UI.Controls;

namespace ZentaTor.BriraTia.UI.Presenters
{
    /// <summary>
    /// Utility class used to spawn and recycle UI controls (views).
    /// </summary>
    public class ControlPool
    {
        /// <summary>
        /// Key = DataSource, Value = List of virtual Views
        /// </summary>
        private Dictionary<object, List<Control>> _views = new Dictionary<object, List<Control>>();

        /// <summary>
        /// Retrieve a view instance for the data source.
        /// </summary>
        /// <param name="key">The data source of interest.</param>
        /// <returns>A control (view) to represent the data source.</returns>
        public Control GetView(object key)
        {
            // A null key would make the dictionary lookup throw, so it is rejected first.
            if (key == null) throw new NullReferenceException();

            Control view = null;
            // Returns null when nothing is pooled for this key, and the caller then has to create
            // a view. Views are handed out oldest first.
            if (_views.ContainsKey(key))
            {
                List<Control> vList = _views[key];

                //remove it from the recycle bin
                if (vList.Count > 0)
                {
                    view = vList[0];
                    vList.RemoveAt(0);
                }
            }

            return view;
        }

        /// <summary>
        /// Return this view for recycling.
        /// </summary>
        /// <param name="key">The data source that this views represents.</param>
        /// <param name="view">The view to recycle.</param>
        public void ReturnView(object key, Control view)
        {
            // This check runs before the null check, so a view that still has subscribers is
            // refused even when the key is null.
            if (view is IEventSubscriptionDiagnostics && ((IEventSubscriptionDiagnostics)view).HasSubscribers)
            {
                //these events should be unsubscribed by the presenter
                throw new InTouchUiException("It appears that virtualizable presenters do not unsubscribe views!");
            }

            // The same view can be returned twice and will then sit in the list twice.
            if (key == null || view == null) throw new NullReferenceException();

            List<Control> vList = null;
            //find the recyclable list
            if (!_views.ContainsKey(key))
            {
                vList = new List<Control>();
                _views.Add(key, vList);
            }
            else
            {
                vList = _views[key];
            }

            //append the recyclable control
            vList.Add(view);
        }


        public void Clear()
        {
            // Pooled views are only dropped here, not disposed.
            _views.Clear();
        }

    }
}
