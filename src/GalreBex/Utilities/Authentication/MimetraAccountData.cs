/*
 * Holds one account's credentials and its five per-user managers, keeping the managers keyed to
 * the account's Uuid. Assigning a different Credentials points the managers at the new user and
 * moves objects still stored under the username over to the Uuid, while Refresh only repoints
 * them. MergeUpdate copies server data into this account, merging four managers independently and
 * reporting every failure together.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using System.Linq;
namespace GalreBex.Utilities.Authentication
{
    [XmlRoot("account")]
    public class MimetraAccountData : IAccount
    {
        private Credentials _Credentials;
        [XmlElement("credentials")]
        public Credentials Credentials
        {
            get
            {
                return this._Credentials;
            }
            set
            {
                // Compared by reference, so assigning the same object again does no work;
                // assigning null after a value throws, because the setup reads
                // Credentials.Username.
                if (this._Credentials != value)
                {
                    this._Credentials = value;
                    this.SetupMutableCollections(true);
                }
            }
        }
        [XmlElement("customData")]
        public String CustomData { get; set; }
        [XmlElement("favouriteList")]
        public FavouritesManager Favourites { get; set; }
        [XmlElement("entitlementList")]
        public EntitlementManager Entitlements { get; set; }
        [XmlElement("annotationList")]
        public AnnotationManager Annotations { get; set; }
        [XmlElement("alarmList")]
        public AlarmNotificationManager Alarms { get; set; }
        [XmlElement("policyAcceptanceList")]
        public PolicyAcceptanceManager AcceptedPolicies { get; set; }
        /// <summary>
        /// Creating the managers here means none is null when Credentials is first set, including
        /// during XML deserialization.
        /// </summary>
        public MimetraAccountData()
        {
            Favourites = new FavouritesManager();
            Entitlements = new EntitlementManager();
            Annotations = new AnnotationManager();
            AcceptedPolicies = new PolicyAcceptanceManager();
            Alarms = new AlarmNotificationManager();
        }
        /// <summary>
        /// Needs Credentials to be set; it only reapplies the Uuid to the five managers.
        /// </summary>
        public void Refresh()
        {
            this.SetupMutableCollections(false);
        }
        public void MergeUpdate(IAccount newAccount)
        {
            // Each merge has its own try, so one failure does not skip the rest: if Annotations
            // and Favourites throw, Entitlements and AcceptedPolicies still merge and the
            // MergeException carries two errors. Alarms is not merged here.
            List<Exception> mergeErrors = new List<Exception>();
            // Copied before any merge, so it is updated even when the call ends in a
            // MergeException.
            CustomData = newAccount.CustomData;
            try
            {
                Entitlements.MergeUpdate(newAccount.Entitlements);
            }
            catch (Exception e)
            {
                mergeErrors.Add(e);
            }

            try
            {
                Annotations.MergeUpdate(newAccount.Annotations);
            }
            catch (Exception e)
            {
                mergeErrors.Add(e);
            }

            try
            {
                Favourites.MergeUpdate(newAccount.Favourites);
            }
            catch (Exception e)
            {
                mergeErrors.Add(e);
            }

            try
            {
                AcceptedPolicies.MergeUpdate(newAccount.AcceptedPolicies);
            }
            catch (Exception e)
            {
                mergeErrors.Add(e);
            }
            if (mergeErrors.Any())
            {
                throw new MergeException(mergeErrors);
            }
        }

        private void SetupMutableCollections(bool checkAll)
        {
            if (checkAll)
            {
                // GetObjects below runs while the managers carry the username; the Uuid is applied
                // only after ownership has been moved.
                Entitlements.Username = this.Credentials.Username;
                Annotations.Username = this.Credentials.Username;
                Favourites.Username = this.Credentials.Username;
                AcceptedPolicies.Username = this.Credentials.Username;
                Alarms.Username = this.Credentials.Username;

                // Only objects that still carry this user's username are taken over, so objects
                // already owned by the Uuid, and other users' objects, are left alone.
                foreach (var obj in this.GetObjects().Where(o => !string.IsNullOrEmpty(o.username) && o.username == this.Credentials.Username))
                {
                    obj.TakeOwnership(this.Credentials.Uuid);
                }
            }
            // Reached on both paths, so after every call each manager's Username is the Uuid.
            Entitlements.Username = this.Credentials.Uuid;
            Annotations.Username = this.Credentials.Uuid;
            Favourites.Username = this.Credentials.Uuid;
            AcceptedPolicies.Username = this.Credentials.Uuid;
            Alarms.Username = this.Credentials.Uuid;

        }
        /// <summary>
        /// Lazy: each manager's objects are read only as the caller iterates, in the order
        /// Entitlements, Annotations, Favourites, AcceptedPolicies, Alarms.
        /// </summary>
        private IEnumerable<MutableDBObject> GetObjects()
        {
            foreach (var e in this.Entitlements.GetAllObjects())
            {
                yield return e;
            }
            foreach (var e in this.Annotations.GetAllObjects())
            {
                yield return e;
            }
            foreach (var e in this.Favourites.GetAllObjects())
            {
                yield return e;
            }
            foreach (var e in this.AcceptedPolicies.GetAllObjects())
            {
                yield return e;
            }
            foreach (var e in this.Alarms.GetAllObjects())
            {
                yield return e;
            }
        }
    }
}
