using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.Events;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;

namespace BuildingDesign.Project.ViewMode
{
    /// <summary>
    /// The view mode item.
    /// </summary>
    /// <typeparam name="V">The type of the vector.</typeparam>
    public class ViewModeItem<V> : NotifyPropertyChange, IEnableableWritable, ISerializable, IId<String>, IEquatable<IId<String>> where V : struct, IVector<V, Double>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModeItem{V}"/> class.
        /// </summary>
        /// <param name="id">The unique idenitfier.</param>
        /// <param name="name">The human readable name.</param>
        /// <param name="onEnabled">The callback to execute on enabling.</param>
        public ViewModeItem(String id, String name, Action<ViewMode<V>> onEnabled)
        {
            _id = id;
            _name = name;
            // The list starts with the constructor callback, and more callbacks can be added
            // through OnEnabled.
            _onEnabled = new List<Action<ViewMode<V>>> { onEnabled };
        }

        #region IEnableableWritable

        /// <summary>
        /// Determines if this view mode is enabled.
        /// </summary>
        public Boolean IsEnabled
        {
            get 
            { 
                return _isEnabled; 
            }
            set
            {
                SetValue
                (
                    "IsEnabled",
                    value != _isEnabled,
                    value,
                    _isEnabled,
                    () => _isEnabled = value
                );
            }
        }

        #endregion

        #region IId<String>

        /// <summary>
        /// The unique identifier.
        /// </summary>
        public String Id
        {
            get
            {
                return _id;
            }
        }

        #endregion

        /// <summary>
        /// The human readable name.
        /// </summary>
        public String Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The collection of callbacks to be executed when this 
        /// view mode is enabled.
        /// </summary>
        public IList<Action<ViewMode<V>>> OnEnabled
        {
            get { return _onEnabled; }
        }

        #region ISerializable

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        /// <param name="data">The data.</param>
        public void Serialize(ISerializationData data)
        {
            // Only the id and the enabled state are written. On reading, the item is looked up by
            // id among the available items, so the name and callbacks come from that lookup and
            // are not stored.
            data.Add(_id, "Id", SerializationType.Element);
            data.Add(_isEnabled, "IsEnabled", SerializationType.Element);
        }

        #endregion

        #region IEquatable<IId<String>>

        /// <summary>
        /// Compares this instance to the other reference.</summary>
        /// <param name="other">The other reference.</param>
        /// <returns>
        /// True when the other reference has the same ID as this instance.</returns>
        public bool Equals(IId<String> other)
        {
            // Equality is by id alone, so two clones of one available item are equal whatever
            // their enabled state.
            return other.Id == Id;
        }

        #endregion

        /// <summary>
        /// The callback list is copied into a new list so that adding to the clone's OnEnabled does
        /// not change the original's list. The delegates themselves are shared.
        /// </summary>
        protected override object DoClone()
        {
            var result = base.DoClone() as ViewModeItem<V>;
            result._onEnabled = new List<Action<ViewMode<V>>>();
            foreach (Action<ViewMode<V>> action in _onEnabled)
            {
                result._onEnabled.Add(action);
            }

            return result;
        }

        private IList<Action<ViewMode<V>>> _onEnabled;
        private Boolean _isEnabled;

        private String _id;
        private String _name;

        /// <summary>
        /// The <see cref="IObjectActivator"/>
        /// for the <see cref="ViewModeItem{V}"/>.
        /// </summary>
        public class Activator : IObjectActivator
        {
            #region IObjectActivator

            public bool CanFillProperties
            {
                get { return false; }
            }

            /// <summary>
            /// This always resolves against ViewMode&lt;Vector3&gt;, whatever the V of the
            /// serialized item.
            /// </summary>
            public object CreateObject(IDeserializationData data)
            {
                Object id = data.GetPropertyValue("Id");
                // An id not among the available items yields null, and the stored item is dropped.
                ViewModeItem<Vector3> result = ViewMode<Vector3>.AvailableViewModeItems.FirstOrDefault(i => Object.Equals(i.Id, id));

                if (result != null)
                {
                    // The shared available item is cloned so that setting the enabled state does
                    // not change the one in the list.
                    result = result.Clone() as ViewModeItem<Vector3>;
                    // A missing IsEnabled value reads as false.
                    result._isEnabled = data.GetPropertyValue<Boolean>("IsEnabled", false);
                }

                return result;
            }

            /// <summary>
            /// CanFillProperties is false, so the whole object is built in CreateObject and this is
            /// never meant to be reached.
            /// </summary>
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }

            #endregion
        }
    }
}
