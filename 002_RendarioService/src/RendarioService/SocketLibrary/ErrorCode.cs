/*
 * Named integer constants for socket error codes, so handlers can compare a caught
 * SocketException's ErrorCode against a name rather than a raw number.
 */
namespace Rendario.SocketLibrary
{
    /// <summary>
    /// Holds only const fields, whose values the compiler copies into calling code, so changing a
    /// number here reaches other assemblies only after they are rebuilt.
    /// </summary>
    public class ErrorCode
    {
        public const int InterruptedCall                = 10004;
        public const int PermissionDenied               = 10013;
        public const int AddressBad                     = 10014;
        public const int InvalidArgument                = 10022;
        public const int TooManySockets                 = 10024;
        public const int ResourceTemporarilyUnavailable = 10035;
        public const int OperationInProcess             = 10036;
        public const int OperationAllreadyInProcess     = 10037;
        public const int SocketOperationOnNoneSocket    = 10038;
        public const int AddressRequired                = 10039;
        public const int MessageTooLong                 = 10040;
        public const int ProtocollWrongTypeForSocket    = 10041;
        public const int BadProtocollOption             = 10042;
        public const int ProtocollNotSupported          = 10043;
        public const int SocketTypeNotSupported         = 10044;
        public const int OperationNotSupported          = 10045;
        public const int ProtocollFamilyNotSupported    = 10046;
        public const int AddressFamilyNotSupported      = 10047;
        public const int AddressInUse                   = 10048;
        public const int AddressNotAvailable            = 10049;
        public const int NetworkDown                    = 10050;
        public const int NetworkUnreachable             = 10051;
        public const int NetworkDropped                 = 10052;
        /// <summary>
        /// BasicTcpSocket.DataReceive does not treat this code as a disconnect, so an aborted
        /// connection reaches SocketException subscribers as an error with this number.
        /// </summary>
        public const int ConnectionAborted              = 10053;
        /// <summary>
        /// BasicTcpSocket.DataReceive compares SocketException.ErrorCode with this value: a match
        /// raises SocketDisconnect, handling a peer reset like an orderly close, while any other
        /// code raises SocketException carrying that code and the exception message.
        /// </summary>
        public const int ConnectionReset                = 10054;
        public const int NoBufferSpace                  = 10055;
        public const int SocketAllreadyConnected        = 10056;
        public const int SocketNotConnected             = 10057;
        public const int SocketNoSendAfterShutDown      = 10058;
        public const int ConnectionTimedOut             = 10060;
        public const int ConnectionRefused              = 10061;
        public const int HostDown                       = 10064;
        public const int HostUnreachable                = 10065;
        public const int TooManyProcesses               = 10067;
        public const int NetworkSubsystemUnavailable    = 10091;
        public const int NoStartup                      = 10093;
        public const int HostNotFound                   = 11001;
        public const int NoneRecoverableError           = 11003;
        public const int NoDataOfRequestedType          = 11004;
    }
}
