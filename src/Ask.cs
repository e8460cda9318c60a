/*
 * Holds one ask as an ask amount, an increment amount and an AskType, all set by the constructor.
 * The two amounts can be changed later through their properties.
 */
using System;

namespace GeneralUtilities
{
    [Serializable]
    public class Ask
    {
        #region Member Variables
        
        private float askAmount;
        private float incAmount;
        private AskType askType;

        #endregion

        #region Methods

        public Ask(float aa, float ia, AskType at)
        {   
            this.AskAmount = aa;
            this.IncAmount = ia;
            this.askType = at;
        }
        #endregion

        #region Properties

        public float AskAmount
        {
            get { return this.askAmount; }
            set { this.askAmount = value; }
        }

        public float IncAmount
        {
            get { return incAmount; }
            set { incAmount = value; }
        }

        /// <summary>
        /// Get-only, so the type given to the constructor stays fixed for the ask's lifetime.
        /// </summary>
        public AskType AskType
        {
            get { return askType; }
        }
        #endregion
    }
}
