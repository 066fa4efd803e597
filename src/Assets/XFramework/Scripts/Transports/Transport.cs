/*
 * Declares the contract each transport implements: setup, teardown, sending a byte buffer, and
 * polling for and reading incoming data, each reporting a Result return code.
 */
namespace Rugs.XNet.Transport
{
    public abstract class Transport
    {
        /// <summary>
        /// Empty bases that each transport subclasses to carry its own per-call values.
        /// </summary>
        public class InitData {}
        public class SendData {}
        public class HasData {}
        public class RecvData {}

        public enum TransportType
        {
            kUDP,
        }
        
        public abstract Result.eReturnCode Init(InitData init = null);

        public abstract Result.eReturnCode Shutdown();

        public abstract Result.eReturnCode Send(SendData sd, byte[] data, uint size);

        /// <summary>
        /// The data arguments are passed by ref so an implementation can hand back an instance of
        /// its own subclass.
        /// </summary>
        public abstract Result.eReturnCode HasWaitingData(ref HasData hd);
        public abstract Result.eReturnCode Recv(ref RecvData rd, ref byte[] data);
        
        public abstract TransportType GetTransportType();

    }
}
