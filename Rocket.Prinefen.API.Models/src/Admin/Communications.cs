namespace Rocket.Prinefen.API.Models.Admin
{
    /// <summary>
    /// Each flag allows one direction of messaging, and each From... method returns its flag
    /// unchanged. A bool defaults to false, so every direction stays disallowed until it is set
    /// explicitly.
    /// </summary>
    public class Communications
    {
        public bool OriginatorToOriginator { get; set; }

        public bool OriginatorToResponder { get; set; }

        public bool ResponderToOriginator { get; set; }

        public bool ResponderToResponder { get; set; }


         /// <summary>
        /// Returns the whether the community allows the sending of messages
        /// from the originator to other originators
        /// </summary>
        /// <returns></returns>
        public bool FromOriginatorToOriginator()
        {
            return OriginatorToOriginator;
        }

        /// <summary>
        /// Returns the whether the community allows the sending of messages
        /// from the originator to some responder
        /// </summary>
        /// <returns></returns>
        public bool FromOriginatorToResponder()
        {
            return OriginatorToResponder;
        }

        /// <summary>
        /// Returns the whether the community allows the sending of messages
        /// from the responder to the original sender
        /// </summary>
        /// <returns></returns>
        public bool FromResponderToOriginator()
        {
            return ResponderToOriginator;
        }

        /// <summary>
        /// Returns the whether the community allows the sending of messages
        /// from the responder to other responders
        /// </summary>
        /// <returns></returns>
        public bool FromResponderToResponder()
        {
            return ResponderToResponder;
        }



    }
}
