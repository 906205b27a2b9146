/*
 * Describes a named role and the set of entity actions it grants, mapped through LinqToDB to the
 * UserRole table and edited in a WPF property grid. Each setter returns early when the value is
 * unchanged and otherwise raises PropertyChanged with the property's name, so bound views refresh
 * only on real changes.
 */
using LinqToDB.Mapping;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace OBVENO.DataFeedsCore
{
    [Table("UserRole")]
    public class UserRole : IEntity, INotifyPropertyChanged
    {
        public UserRole()
        {
            // Starts with an empty rights set so callers can add actions without a null check.
            Rights = new HashSet<EntityAction>();
        }

        private long        _id;
        private string      _name;
        private string      _description;
        private HashSet<EntityAction> _rights;

        #region Properties

        /// <summary>
        /// With Identity, the database generates the key on insert.
        /// </summary>
        [Identity, PrimaryKey, Browsable(false)]
        public long Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;

                _id = value;
                OnPropertyChanged("Id");
            }
        }

        [Column, DisplayName("Name"), Category("1. Role"), PropertyOrder(10)]
        public string Name
        {
            [DebuggerStepThrough]
            get { return _name; }
            set
            {
                if (_name == value)
                    return;

                _name = value;
                OnPropertyChanged("Name");
            }
        }

        [Column, DisplayName("Description"), Category("1. Role"), PropertyOrder(20), Nullable]
        public string Description
        {
            [DebuggerStepThrough]
            get { return _description; }
            set
            {
                if (_description == value)
                    return;

                _description = value;
                OnPropertyChanged("Description");
            }
        }

        [DisplayName("Rights"), Category("1. Role"), PropertyOrder(30)]
        public HashSet<EntityAction> Rights
        {
            [DebuggerStepThrough]
            get { return _rights; }
            set
            {
                // This compares by reference, so assigning another instance that holds the same
                // actions still raises a change, while adding to or removing from the current set
                // raises none.
                if (ReferenceEquals(_rights, value))
                    return;

                _rights = value;
                OnPropertyChanged("Rights");
            }
        }

        [Browsable(false)]
        public EntityType EntityType { get { return EntityType.UserRole; } }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copies the handler to a local so that a subscriber removed between the null check
            // and the call cannot cause a NullReferenceException.
            var eh = PropertyChanged;
            if (eh != null)
                eh(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
