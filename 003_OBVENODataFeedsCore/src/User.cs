/*
 * Models a user account for LinqToDB mapping and for editing in a WPF property grid, and stores
 * its password as a salted hash. Every property setter that has an equality check returns early on
 * an equal value and otherwise raises PropertyChanged, so a bound editor sees each real change
 * once. The Group and Role setters copy the related object's Id into the foreign-key columns, and
 * the Id setter hands this instance back to each portfolio in the list. Password holds a SHA-256
 * hash of the Salt text followed by the plain password, so Salt must be set before the hash is
 * computed, and Check must see the same Salt that produced the stored Password.
 */
namespace OBVENO.DataFeedsCore
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Security.Cryptography;
    using System.Text;
    using LinqToDB.Data;
    using LinqToDB.Mapping;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    [Table(nameof(User))]
    public class User : IEntity, INotifyPropertyChanged
    {
        #region fields

        private long id;
        private long groupId;
        private UserGroup group;
        private long roleId;
        private UserRole role;
        private string login;
        private string password;
        private string salt;
        private string name;
        private string description;
        private string email;
        private string country;
        private string zip;
        private string address;
        private string phone;
        private bool isOnline;
        private bool isLocked;
        private DateTime? expiryDate;
        private DateTime? lastLogonTime;
        /// <summary>
        /// Both constructors create this list empty, so the Id setter can loop over it without a
        /// null check.
        /// </summary>
        private List<Portfolio> portfolios;
        private List<PortfolioViewer> portfolioViewers;

        #endregion

        #region Public properties

        [Browsable(false)]
        [PrimaryKey, Identity]
        public long Id
        {
            get => this.id;
            set
            {
                if (this.id == value)
                {
                    return;
                }

                this.id = value;

                // Runs only when the Id really changes, and reassigns User on every portfolio
                // already in the list to this instance.
                foreach (var portfolio in this.portfolios)
                {
                    portfolio.User = this;
                }

                this.OnPropertyChanged(nameof(this.Id));
            }
        }

        [Browsable(false)]
        [Column]
        public long GroupId
        {
            get => this.groupId;
            // A plain setter: it raises no PropertyChanged and does not touch the Group object, so
            // the two can disagree if only the Id is assigned.
            set => this.groupId = value;
        }

        [DisplayName("Group")]
        [Category("1. Common")]
        [Association(ThisKey = nameof(GroupId), OtherKey = nameof(UserGroup.Id))]
        [PropertyOrder(20)]
        public UserGroup Group
        {
            get => this.group;
            set
            {
                if (this.@group == value)
                {
                    return;
                }

                this.@group = value;

                // Null keeps the old key rather than clearing it: with GroupId 5, assigning Group
                // = null leaves Group null but GroupId still 5.
                this.GroupId = value?.Id ?? this.GroupId;

                this.OnPropertyChanged(nameof(this.Group));
            }
        }

        [Column]
        [Browsable(false)]
        public long RoleId
        {
            get => this.roleId;
            set => this.roleId = value;
        }

        [DisplayName("Role")]
        [Category("1. Common")]
        [Association(ThisKey = nameof(RoleId), OtherKey = nameof(UserRole.Id))]
        [PropertyOrder(10)]
        public UserRole Role
        {
            get => this.role;
            set
            {
                if (this.@role == value)
                {
                    return;
                }

                this.@role = value;

                // Same rule as Group: assigning null clears Role but keeps the previous RoleId.
                this.RoleId = value?.Id ?? this.RoleId;

                this.OnPropertyChanged(nameof(this.Role));
            }
        }

        [Category("2. User")]
        [Column]
        [DisplayName("Login")]
        [PropertyOrder(20)]
        public string Login
        {
            get => this.login;
            set
            {
                if (this.login == value)
                {
                    return;
                }

                this.login = value;

                this.OnPropertyChanged(nameof(this.Login));
            }
        }
        
        /// <summary>
        /// The constructor and Update store a hash here; a direct assignment stores the text as
        /// given, and Check would then compare a hash against that raw text.
        /// </summary>
        [Category("2. User")]
        [Column]
        [DisplayName("Password")]
        [PropertyOrder(30)]
        public string Password
        {
            get => this.password;
            set
            {
                if (this.password == value)
                {
                    return;
                }

                this.password = value;

                this.OnPropertyChanged(nameof(this.Password));
            }
        }

        /// <summary>
        /// Changing Salt on its own makes Check fail for the current Password, because that hash
        /// was computed with the old salt.
        /// </summary>
        [Browsable(false)]
        [Column]
        public string Salt
        {
            get => this.salt;
            set
            {
                if (this.salt == value)
                {
                    return;
                }

                this.salt = value;

                this.OnPropertyChanged(nameof(this.Salt));
            }
        }

        [Category("2. User")]
        [Column]
        [DisplayName("Name")]
        [PropertyOrder(10)]
        public string Name
        {
            get => this.name;
            set
            {
                if (this.name == value)
                {
                    return;
                }

                this.name = value;

                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        [Category("2. User")]
        [Column]
        [Nullable]
        [DisplayName("Description")]
        [PropertyOrder(40)]
        public string Description
        {
            get => this.description;
            set
            {
                if (this.description == value)
                {
                    return;
                }

                this.description = value;

                this.OnPropertyChanged(nameof(this.Description));
            }
        }

        [Category("2. User")]
        [Column]
        [Nullable]
        [DisplayName("Email")]
        [PropertyOrder(50)]
        public string Email
        {
            get => this.email;
            set
            {
                if (this.email == value)
                {
                    return;
                }

                this.email = value;

                this.OnPropertyChanged(nameof(this.Email));
            }
        }

        [Category("2. User")]
        [Column]
        [Nullable]
        [DisplayName("Country")]
        [PropertyOrder(60)]
        public string Country
        {
            get => this.country;
            set
            {
                if (this.country == value)
                {
                    return;
                }

                this.country = value;

                this.OnPropertyChanged(nameof(this.Country));
            }
        }

        [Category("2. User")]
        [Column]
        [Nullable]
        [DisplayName("Zip")]
        [PropertyOrder(70)]
        public string Zip
        {
            get => this.zip;
            set
            {
                if (this.zip == value)
                {
                    return;
                }

                this.zip = value;

                this.OnPropertyChanged(nameof(this.Zip));
            }
        }

        [Category("2. User")]
        [Column]
        [Nullable]
        [DisplayName("Address")]
        [PropertyOrder(80)]
        public string Address
        {
            get => this.address;
            set
            {
                if (this.address == value)
                {
                    return;
                }

                this.address = value;

                this.OnPropertyChanged(nameof(this.Address));
            }
        }

        [Category("2. User")]
        [Column]
        [Nullable]
        [DisplayName("Phone")]
        [PropertyOrder(90)]
        public string Phone
        {
            get => this.phone;
            set
            {
                if (this.phone == value)
                {
                    return;
                }

                this.phone = value;

                this.OnPropertyChanged(nameof(this.Phone));
            }
        }

        /// <summary>
        /// Unlike its neighbours this property has no Column attribute, and it is also hidden from
        /// the grid.
        /// </summary>
        [Browsable(false)]
        public bool IsOnline
        {
            get => this.isOnline;
            set
            {
                if (this.isOnline == value)
                {
                    return;
                }

                this.isOnline = value;

                this.OnPropertyChanged(nameof(this.IsOnline));
            }
        }

        [Browsable(false)]
        [Category("3. Extended")]
        [Column]
        [DisplayName("Is locked")]
        [PropertyOrder(10)]
        public bool IsLocked
        {
            get => this.isLocked;
            set
            {
                if (this.isLocked == value)
                {
                    return;
                }

                this.isLocked = value;

                this.OnPropertyChanged(nameof(this.IsLocked));
            }
        }

        [Category("3. Extended")]
        [Column]
        [DisplayName("Expiry date")]
        [PropertyOrder(20)]
        public DateTime? ExpiryDate
        {
            get => this.expiryDate;
            set
            {
                if (this.expiryDate == value)
                {
                    return;
                }

                this.expiryDate = value;

                this.OnPropertyChanged(nameof(this.ExpiryDate));
            }
        }

        /// <summary>
        /// ReadOnly only locks the value in the property grid; code can still assign it through the
        /// setter.
        /// </summary>
        [Category("3. Extended")]
        [Column]
        [DisplayName("Last logon")]
        [PropertyOrder(30)]
        [ReadOnly(true)]
        public DateTime? LastLogonTime
        {
            get => this.lastLogonTime;
            set
            {
                if (this.lastLogonTime == value)
                {
                    return;
                }

                this.lastLogonTime = value;

                this.OnPropertyChanged(nameof(this.LastLogonTime));
            }
        }

        /// <summary>
        /// Loaded by matching Portfolio.UserId to Id; the private setter means callers change the
        /// contents, never the list itself.
        /// </summary>
        [Browsable(false)]
        [Association(ThisKey = nameof(Id), OtherKey = nameof(Portfolio.UserId))]
        public List<Portfolio> Portfolios
        {
            get => this.portfolios;
            private set => this.portfolios = value;
        }

        /// <summary>
        /// Carries no Association attribute, so it holds whatever code adds to the empty list made
        /// by the constructor.
        /// </summary>
        [Browsable(false)]
        public List<PortfolioViewer> PortfolioViewers
        {
            get => this.portfolioViewers;
            private set => this.portfolioViewers = value;
        }

        #endregion

        [Browsable(false)]
        public EntityType EntityType => EntityType.User;

        /// <summary>
        /// Creates both lists empty so that the Id setter and callers can rely on them being
        /// non-null.
        /// </summary>
        public User()
        {
            this.Portfolios = new List<Portfolio>();
            this.PortfolioViewers = new List<PortfolioViewer>();
        }

        /// <summary>
        /// Rejects a null login or password before any state is set, then salts and hashes the
        /// password.
        /// </summary>
        public User(string login, string password) : this()
        {
            if (login == null)
            {
                throw new ArgumentNullException(nameof(login));
            }

            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            this.Login = login;
            // Must run before the next line, because GetHashedPassword reads this.Salt.
            this.Salt = GetRandomSalt();
            this.Password = GetHashedPassword(password);
        }

        #region Public methods

        /// <summary>
        /// Recomputes the hash with the current Salt and compares the two strings ordinally. A null
        /// password is not rejected: concatenating null with Salt yields just the Salt text, which
        /// is then hashed.
        /// </summary>
        public bool Check(string password) => GetHashedPassword(password) == this.Password;
        
        /// <summary>
        /// Draws a fresh salt on each call, so storing the same password twice gives two different
        /// Password values. Unlike the constructor it does not check for null.
        /// </summary>
        public void Update(string password)
        {
            this.Salt = GetRandomSalt();
            this.Password = GetHashedPassword(password);
        }

        #endregion

        #region Private methods

        private string GetHashedPassword(string password)
        {
            // The salt is prepended as text; a null Salt concatenates as an empty string.
            var data = Encoding.UTF8.GetBytes(this.Salt + password);

            try
            {
                using (var cryptHash = new SHA256Managed())
                {
                    // The 32-byte SHA-256 digest is decoded as UTF-8 text, and that text is the
                    // form stored in Password and compared in Check.
                    return Encoding.UTF8.GetString(cryptHash.ComputeHash(data, 0, data.Length));
                }
            }
            finally
            {
                // Runs in finally, so the salted input bytes are zeroed even if hashing throws.
                Array.Clear(data, 0, data.Length);
            }
        }

        private static string GetRandomSalt()
        {
            // Nine random bytes from the platform random number generator, decoded as UTF-8 text
            // to form the salt string.
            var bytes = new byte[9];
            RandomNumberGenerator.Create().GetBytes(bytes);
            return Encoding.UTF8.GetString(bytes);
        }

        #endregion

        /// <summary>
        /// A null Role prints as empty: Login "ann" with no role gives "ann ()".
        /// </summary>
        public override string ToString() => $"{this.Login} ({this.Role})";

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached; derived classes may override it.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) =>
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        
        #endregion
    }
}
