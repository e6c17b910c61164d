/*
 * Holds one localization record: the UniqueID a control was marked under, a naming-container path
 * used as a fallback match, and an optional custom resource key. All three values live in a
 * StateBag created on first use, so the owning collection can track, save and restore each record
 * through IStateManager. Unset values read as empty strings.
 */
namespace LANDETRO.Common.Web.Localization
{
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.Design;
    using System.Drawing.Design;

    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ControlBuilder(typeof(LANDETRO.Common.Web.Localization.StringsProviderSettingControlBuilder))]
    public class StringsProviderSetting : IStateManager
    {
        [NotifyParentProperty(true)]
        public string ControlID
        {
            get
            {
                string str = (string)this.ViewState["ControlID"];
                if (str != null)
                {
                    return str;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["ControlID"] = value;
            }
        }

        [NotifyParentProperty(true)]
        public string ControlID2
        {
            get
            {
                string str = (string)this.ViewState["ControlID2"];
                if (str != null)
                {
                    return str;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["ControlID2"] = value;
            }
        }

        [NotifyParentProperty(true)]
        public string CustomStringID
        {
            get
            {
                string str = (string)this.ViewState["CustomStringID"];
                if (str != null)
                {
                    return str;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["CustomStringID"] = value;
            }
        }

        /// <summary>
        /// Marks every stored key dirty so the next save writes all values, not only those changed
        /// since tracking began; the collection calls this for newly added items and before a full
        /// save.
        /// </summary>
        internal void SetDirty()
        {
            if (this._viewState != null)
            {
                ICollection keys = this._viewState.Keys;
                foreach (string str in keys)
                {
                    this._viewState.SetItemDirty(str, true);
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected StateBag ViewState
        {
            // Creates the bag on first use and starts its tracking if this record already tracks,
            // so later writes count as changes.
            get
            {
                if (this._viewState == null)
                {
                    this._viewState = new StateBag();
                    if (this._isTrackingViewState)
                    {
                        ((IStateManager)this._viewState).TrackViewState();
                    }
                }
                return this._viewState;
            }
        }

        private bool _isTrackingViewState;
        private StateBag _viewState;

        #region IStateManager Members

        bool IStateManager.IsTrackingViewState
        {
            get
            {
                return this._isTrackingViewState;
            }
        }

        /// <summary>
        /// Null state is ignored; otherwise values load into the bag, creating it if needed.
        /// </summary>
        void IStateManager.LoadViewState(object savedState)
        {
            if (savedState != null)
            {
                ((IStateManager)this.ViewState).LoadViewState(savedState);
            }
        }

        /// <summary>
        /// Returns null when no value was ever stored, which the collection treats as an unchanged
        /// item.
        /// </summary>
        object IStateManager.SaveViewState()
        {
            if (this._viewState != null)
            {
                return ((IStateManager)this._viewState).SaveViewState();
            }
            return null;
        }

        /// <summary>
        /// The flag is kept so a bag created later also starts tracking.
        /// </summary>
        void IStateManager.TrackViewState()
        {
            this._isTrackingViewState = true;
            if (this._viewState != null)
            {
                ((IStateManager)this._viewState).TrackViewState();
            }
        }

        #endregion
    }
}
