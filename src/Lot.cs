/*
 * A serializable, mutable record of one lot: its number, description, image string, sale status,
 * high bid, and the ID, description and type of its group. Both constructors assign every field
 * through the public setters. Each property is a plain read-write wrapper around its backing
 * field, so callers can change any value after construction.
 */
using System;

namespace GeneralUtilities {
    [Serializable]
    public class Lot {
        private string lotNumber;
        private string description;
        private string image;
        /// <summary>
        /// The status starts as whatever the caller passes in, and nothing in this class moves a
        /// lot between ForSale, Sold and Passed.
        /// </summary>
        private LotSoldStatus soldStatus;
        /// <summary>
        /// Stored as a float, so bid amounts are binary floating-point values and can round; for
        /// example, 0.1 is not exact.
        /// </summary>
        private float highBid;
        private string lotGroupID;
        private string lotGroupDescr;
        private GroupType lotGroupType;


        // Constructor without Group Context.
        public Lot(string lnum, string descr, string img, LotSoldStatus sldStatus,
            float hiBid, string lotGrpID, string lotGrpDescr, GroupType lotGroupType) {
            LotNumber = lnum;
            Description = descr;
            Image = img;
            SoldStatus = sldStatus;
            HighBid = hiBid;
            LotGroupID = lotGrpID;
            LotGroupDescr = lotGrpDescr;
            LotGroupType = lotGroupType;
        }

        // Constructor with Group Context.
        public Lot(string lnum, string descr, string img, LotSoldStatus sldStatus,
            float hiBid, string lotGrpID, string lotGrpDescr, GroupType lotGroupType, Group g) {
            LotNumber = lnum;
            Description = descr;
            Image = img;
            SoldStatus = sldStatus;
            HighBid = hiBid;
            LotGroupID = lotGrpID;
            LotGroupDescr = lotGrpDescr;
            LotGroupType = lotGroupType;
        }


        public string LotNumber {
            get { return lotNumber; }
            set { lotNumber = value; }
        }
        public string Description {
            get { return description; }
            set { description = value; }
        }
        public string Image {
            get { return image; }
            set { image = value; }
        }
        public LotSoldStatus SoldStatus {
            get { return soldStatus; }
            set { soldStatus = value; }
        }
        public float HighBid {
            get { return highBid; }
            set { highBid = value; }
        }
        public string LotGroupID {
            get { return lotGroupID; }
            set { lotGroupID = value; }
        }
        public string LotGroupDescr {
            get { return lotGroupDescr; }
            set { lotGroupDescr = value; }
        }
        public GroupType LotGroupType {
            get { return lotGroupType; }
            set { lotGroupType = value; }
        }
    }
}
