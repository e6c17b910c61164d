/*
 * Ordered list of StringsProviderSetting records with ASP.NET view-state support. While tracking,
 * Add tracks the new item and marks all its values dirty. Insert, RemoveAt, Clear and replacement
 * by index set _saveAll, because positions may have shifted. SaveViewState then writes either
 * every item's full state as an ArrayList or a Pair of changed indices and their states, and
 * LoadViewState accepts both shapes. The typed members hold the logic; the IList members check the
 * argument's type and forward to them.
 */
namespace LANDETRO.Common.Web.Localization
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing.Design;
    using System.Web.UI;

    [Editor(typeof(CollectionEditor), typeof(UITypeEditor))]    
    public class StringsProviderSettingCollection : IList, ICollection, IEnumerable, IStateManager
    {
        private ArrayList settings;
        private bool _isTrackingViewState;
        /// <summary>
        /// Once set it stays set, so every later save writes the full list.
        /// </summary>
        private bool _saveAll;

        /// <summary>
        /// Internal, so only this library, such as the provider's Settings getter, creates
        /// collections.
        /// </summary>
        internal StringsProviderSettingCollection()
        {
            this.settings = new ArrayList();
        }

        public StringsProviderSetting this[int index]
        {
            get
            {
                return (StringsProviderSetting)this.settings[index];
            }
        }

        /// <summary>
        /// Null is rejected. When tracking, the item is tracked and fully dirtied so its values
        /// appear in the next incremental save; the returned value is its index.
        /// </summary>
        public int Add(StringsProviderSetting item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            this.settings.Add(item);
            if (this._isTrackingViewState)
            {
                ((IStateManager)item).TrackViewState();
                item.SetDirty();
            }
            return (this.settings.Count - 1);
        }

        /// <summary>
        /// Clearing while tracking forces a full save, which returns null once the list is empty.
        /// </summary>
        public void Clear()
        {
            this.settings.Clear();
            if (this._isTrackingViewState)
            {
                this._saveAll = true;
            }
        }

        /// <summary>
        /// Null returns false here, whereas IndexOf and Remove throw on null.
        /// </summary>
        public bool Contains(StringsProviderSetting item)
        {
            if (item == null)
            {
                return false;
            }
            return this.settings.Contains(item);
        }

        public int IndexOf(StringsProviderSetting item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            return this.settings.IndexOf(item);
        }

        public void Insert(int index, StringsProviderSetting item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            this.settings.Insert(index, item);
            if (this._isTrackingViewState)
            {
                ((IStateManager)item).TrackViewState();
                this._saveAll = true;
            }
        }

        public void RemoveAt(int index)
        {
            this.settings.RemoveAt(index);
            if (this._isTrackingViewState)
            {
                this._saveAll = true;
            }
        }

        /// <summary>
        /// An item not in the list is ignored.
        /// </summary>
        public void Remove(StringsProviderSetting item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            int index = this.IndexOf(item);
            if (index >= 0)
            {
                this.RemoveAt(index);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return this.settings.GetEnumerator();
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Count
        {
            get
            {
                return this.settings.Count;
            }
        }

        public void CopyTo(Array array, int index)
        {
            this.settings.CopyTo(array, index);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        #region IStateManager Members

        bool IStateManager.IsTrackingViewState
        {
            get
            {
                return this._isTrackingViewState;
            }
        }

        /// <summary>
        /// An ArrayList means a full save: the list is rebuilt with one new item per entry, and
        /// _saveAll is set again. A Pair means an incremental save whose indices refer to existing
        /// items; an index at or past Count appends a new item instead. Example: with two items and
        /// indices [0, 2], item 0 is updated and a third item is appended.
        /// </summary>
        void IStateManager.LoadViewState(object savedState)
        {
            if (savedState == null)
            {
                return;
            }
            if (savedState is ArrayList)
            {
                this._saveAll = true;
                ArrayList list = (ArrayList)savedState;
                this.settings = new ArrayList(list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    StringsProviderSetting item = new StringsProviderSetting();
                    this.Add(item);
                    ((IStateManager)item).LoadViewState(list[i]);
                }
            }
            else
            {
                Pair pair = (Pair)savedState;
                ArrayList first = (ArrayList)pair.First;
                ArrayList second = (ArrayList)pair.Second;
                for (int j = 0; j < first.Count; j++)
                {
                    int settingIndex = (int)first[j];
                    if (settingIndex < this.Count)
                    {
                        ((IStateManager)this.settings[settingIndex]).LoadViewState(second[j]);
                    }
                    else
                    {
                        StringsProviderSetting newSetting = new StringsProviderSetting();
                        this.Add(newSetting);
                        ((IStateManager)newSetting).LoadViewState(second[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Starts tracking for the list and every current item; later items are tracked by Add,
        /// Insert or the indexer.
        /// </summary>
        void IStateManager.TrackViewState()
        {
            this._isTrackingViewState = true;
            foreach (StringsProviderSetting setting in this.settings)
            {
                ((IStateManager)setting).TrackViewState();
            }
        }

        /// <summary>
        /// Full mode dirties each item first so its whole state is written, and returns null for an
        /// empty list. Incremental mode keeps only items whose own save is non-null, pairing each
        /// state with its index, and returns null when nothing changed.
        /// </summary>
        object IStateManager.SaveViewState()
        {
            int count;
            if (this._saveAll)
            {
                count = this.Count;
                ArrayList list = new ArrayList(count);
                for (int i = 0; i < count; i++)
                {
                    StringsProviderSetting setting = (StringsProviderSetting)this.settings[i];
                    setting.SetDirty();
                    list.Add(((IStateManager)setting).SaveViewState());
                }
                if (list.Count > 0)
                {
                    return list;
                }
                return null;
            }
            count = this.Count;
            ArrayList indices = new ArrayList();
            ArrayList states = new ArrayList();
            for (int j = 0; j < count; j++)
            {
                StringsProviderSetting changedSetting = (StringsProviderSetting)this.settings[j];
                object state = ((IStateManager)changedSetting).SaveViewState();
                if (state != null)
                {
                    states.Add(state);
                    indices.Add(j);
                }
            }
            if (indices.Count > 0)
            {
                return new Pair(indices, states);
            }
            return null;
        }
    #endregion


        #region IList Members

        bool System.Collections.IList.IsFixedSize
        {
            get { return false; }
        }

        bool System.Collections.IList.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Replacing an item while tracking forces a full save; a value that is not a setting fails
        /// the cast and throws.
        /// </summary>
        object System.Collections.IList.this[int index]
        {
            get
            {
                return this.settings[index];
            }
            set
            {
                StringsProviderSetting item = (StringsProviderSetting)value;
                this.settings[index] = item;
                if (this._isTrackingViewState)
                {
                    ((IStateManager)item).TrackViewState();
                    this._saveAll = true;
                }
            }
        }

        /// <summary>
        /// Only StringsProviderSetting is accepted; null and other types throw rather than being
        /// stored.
        /// </summary>
        int System.Collections.IList.Add(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!(item is StringsProviderSetting))
            {
                throw new ArgumentException("item must be a StringsProviderSetting");
            }
            return this.Add((StringsProviderSetting)item);
        }

        void System.Collections.IList.Clear()
        {
            this.Clear();
        }

        /// <summary>
        /// Any object that is not a setting, null included, is reported as not contained.
        /// </summary>
        bool System.Collections.IList.Contains(object item)
        {
            return this.Contains(item as StringsProviderSetting);
        }

        int System.Collections.IList.IndexOf(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!(item is StringsProviderSetting))
            {
                throw new ArgumentException("item must be a StringsProviderSetting");
            }
            return this.IndexOf((StringsProviderSetting)item);
        }

        void System.Collections.IList.Insert(int index, object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!(item is StringsProviderSetting))
            {
                throw new ArgumentException("item must be a StringsProviderSetting");
            }
            this.Insert(index, (StringsProviderSetting)item);
        }

        void System.Collections.IList.Remove(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!(item is StringsProviderSetting))
            {
                throw new ArgumentException("item must be a StringsProviderSetting");
            }
            this.Remove((StringsProviderSetting)item);
        }

        void System.Collections.IList.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }


        #endregion
    }

    /// <summary>
    /// Builds the setting tags in markup; refusing whitespace literals keeps the spaces and line
    /// breaks between tags from being parsed as content.
    /// </summary>
    public class StringsProviderSettingControlBuilder : ControlBuilder
    {
        public override bool AllowWhitespaceLiterals()
        {
            return false;
        }
    }
}
