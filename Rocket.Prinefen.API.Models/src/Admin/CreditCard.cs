namespace Rocket.Prinefen.API.Models.Admin
{
    /// <summary>
    /// This is a plain holder with no validation. Number and CVVCode are strings, so leading zeros
    /// are kept. Expiry month and year are separate ints, and each is 0 until set.
    /// </summary>
    public class CreditCard
    {
        /// <summary>
        /// Returns the numeric identifier of the credit card
        /// </summary>
        /// <returns></returns>
        public string Number { get; set; } 

        /// <summary>
        /// Returns the month and year that the credit card expires
        /// </summary>
        /// <returns></returns>
        public int ExpiryMonth { get; set; } 

        /// <summary>
        /// Returns the month and year that the credit card expires
        /// </summary>
        /// <returns></returns>
        public int ExpiryYear { get; set; } 

        /// <summary>
        /// Returns the security code on the credit card (for
        /// card-not-present transactions)
        /// </summary>
        /// <returns></returns>
        public string CVVCode { get; set; }


        public string GetNumber()
        {
            return Number;
        }

        public int GetExpiryMonth()
        {
            return ExpiryMonth;
        }

        public int GetExpiryYear()
        {
            return ExpiryYear;
        }

        public string GetCVVCode()
        {
            return CVVCode;
        }
    }
}
