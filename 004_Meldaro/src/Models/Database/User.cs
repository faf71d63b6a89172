/*
 * Holds one user record that is stored as a row in the local SQLite "User" table and exchanged as
 * JSON through Newtonsoft. Properties marked Ignore are kept out of the table and serve display or
 * selection state, while JsonIgnore keeps a property out of the JSON. Change notification goes
 * through the PropertyChanged event, raised by the protected helpers at the bottom.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Meldaro.Models.Database
{
    [Table("User")]
    public class User : INotifyPropertyChanged
    {
        private string _username;     //username
        

        /// <summary>
        /// MobileID is the local auto-incremented key, while ID is the separate identifier read
        /// from and written to JSON.
        /// </summary>
        [JsonProperty("MobileID")]
        [PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username
        {
            get => _username;
            set
            {
                if (_username != value)
                {
                    _username = value;
                }
            }
        }
        public RoleType Role { get; set; }

        [JsonIgnore]
        [System.ComponentModel.DefaultValue(null)]
        public DateTime LastSignedIn { get; set; }  //This is not a synced property
        public DateTime LastSynced { get; set; }
        public int OrganisationID { get; set; }

        public int DefaultAssessorID { get; set; }
        public int ClassroomID { get; set; }
        public int PlacementID { get; set; }
        public int ProviderID { get; set; }
        public int DefaultEmployerID { get; set; }


        public DateTime Dob { get; set; }
        public DateTime StartOn { get; set; }
        public bool? SupportFunding { get; set; }
        public int? LearnerStatusID { get; set; }
        public int Progress { get; set; }
        public bool? HasHadFirstSync { get; set; }

        public string ProfileImageFilename { get; set; }
        public string ProfileImagePath { get; set; }

        [Ignore]
        public byte[] ProfileImageBytes { get; set; }
        [Ignore]
        public Image ProfileImage { get; set; }
        [Ignore]
        public bool Selected { get; set; }
        /// <summary>
        /// String concatenation treats a null name part as empty, so a missing FirstName yields a
        /// leading space before LastName.
        /// </summary>
        [Ignore]
        public string FullName => FirstName + " " + LastName;

        [Ignore]
        public string LastSyncString
        {
            get
            {
                

                // DateTime.Compare checks ticks only and ignores Kind, so LastSynced is read as
                // UTC here to match UtcNow.
                DateTime lastSynced = this.LastSynced;
                DateTime ninetyDaysAgo = DateTime.UtcNow.AddDays(-90);
                

                // A user never synced keeps the default DateTime.MinValue, which is older than
                // ninety days and so gets the message below.
                if (DateTime.Compare(lastSynced, ninetyDaysAgo) >= 0)
                {
                    return lastSynced.ToLocalTime().ToString("d MMM yy, HH:mm:sstt", CultureInfo.CreateSpecificCulture("en-GB"));
                }
                else
                    return "Not yet synced, please sync learner";
            }
        }
        [Ignore]
        public Color BackgroundColour { get; set; }
        [Ignore]
        public Color BorderColour { get; set; }
        [Ignore]
        public bool UserAvailable { get; set; }
        [Ignore]
        public string ArchivedStatus { get; set; }
        [Ignore]
        public bool Archived { get; set; }
        /// <summary>
        /// Kept out of the table but still read from JSON, so assigned forms live only in memory
        /// after loading.
        /// </summary>
        [Ignore]
        [JsonProperty("AssignedForms")]
        public List<int> AssignedForms { get; set; }
        [Ignore]
        [JsonIgnore]
        public string NextPlannedVisit { get; set; }



        /// <summary>
        /// When the value is unchanged it returns false and skips both the callback and the
        /// notification; otherwise it stores the value, runs onChanged, then notifies.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Reading the event into a local first means a handler removed after the null check
            // cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Same as OnPropertyChanged, but the caller must pass the property name explicitly.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
