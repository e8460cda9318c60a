using System.Net.Sockets;

namespace GeneralUtilities {
    /// <summary>
    /// Structure for containing immortal buffers which are transmitted on behalf of a client.
    /// </summary>
    internal class TransmitRequest {
        /// <summary>
        /// The number of failed send attempts a single request may have before it is given up.
        /// </summary>
        public const int MAX_ERRORS_ALLOWED = 3;

        public byte[] _eventBuffer;
        public int _curIndex;
        /// <summary>
        /// The count to send may be shorter than the buffer, so the length of _eventBuffer is not
        /// the count.
        /// </summary>
        public int _bytesRemaining;
        public int _failureCount;
                
        public TransmitRequest(byte[] bytesToTransmit, int byteCount) {
            _eventBuffer = bytesToTransmit;
            _curIndex = 0;
            _bytesRemaining = byteCount;
            _failureCount = 0;
        }
    }
}
