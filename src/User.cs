/*
 * A serializable, mutable user record with an ID, type, name, phone, bidding limit, alive flag and
 * two Guids. The full constructor generates a fresh Guid, copies it into DeadGUID and marks the
 * user alive. The Guids have getters only, so they are fixed once the object is built.
 */
using System;

namespace GeneralUtilities {
    [Serializable]
    public class User {
        private int userID;
        private UserType userType;
        private string userName;
        private string primaryPhone;
        private Guid userGUID;
        private Guid deadGUID;
        private bool isAlive;
        private float biddingLimit;

        public int UserID {
            get { return userID; }
            set { userID = value; }
        }

        public UserType UserType {
            get { return userType; }
            set { userType = value; }
        }

        public string UserName {
            get { return userName; }
            set { userName = value; }
        }

        public string PrimaryPhone {
            get { return primaryPhone; }
            set { primaryPhone = value; }
        }

        /// <summary>
        /// Stored as a float, the same numeric type that Lot uses for HighBid.
        /// </summary>
        public float BiddingLimit {
            get { return biddingLimit; }
            set { biddingLimit = value; }
        }

        public Guid UserGUID {
            get { return userGUID; }
        }

        public Guid DeadGUID {
            get { return deadGUID; }
        }

        public bool IsAlive {
            get { return isAlive; }
            set { isAlive = value; }
        }

        /// <summary>
        /// Leaves every field at its default: IsAlive is false, numbers are zero, strings are null
        /// and both Guids are default(Guid).
        /// </summary>
        public User() {

        }

        public User(int usrID, UserType usrTyp, string usrNm, string priPhone,
            float bdngLimit) {
            userGUID = Guid.NewGuid();
            deadGUID = userGUID;
                     
            UserID = usrID;
            UserType = usrTyp;
            UserName = usrNm;
            PrimaryPhone = priPhone;
            BiddingLimit = bdngLimit;
            IsAlive = true;
        }
    }
}
