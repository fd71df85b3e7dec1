/*
 * Enumerations shared by the networking layer: why a message is resent, the stages a connection
 * passes through, delivery guarantees stored in one byte, and kinds of incoming message whose
 * nonzero values are each a distinct single bit.
 */
namespace Lidgren.Network
{
	internal enum MessageResendReason
	{
		Delay,
		HoleInSequence
	}
	public enum NetConnectionStatus
	{
		None,
		InitiatedConnect,
		ReceivedInitiation,
		RespondedAwaitingApproval,
		RespondedConnect,
		Connected,
		Disconnecting,
		Disconnected
	}

	public enum NetDeliveryMethod : byte
	{
		Unknown = 0,
		Unreliable = 1,
		UnreliableSequenced = 2,
		ReliableUnordered = 34,
		ReliableSequenced = 35,
		ReliableOrdered = 67
	}
	public enum NetIncomingMessageType
	{
		Error = 0,
		StatusChanged = 1,
		UnconnectedData = 2,
		ConnectionApproval = 4,
		Data = 8,
		Receipt = 16,
		DiscoveryRequest = 32,
		DiscoveryResponse = 64,
		VerboseDebugMessage = 128,
		DebugMessage = 256,
		WarningMessage = 512,
		ErrorMessage = 1024,
		NatIntroductionSuccess = 2048,
		ConnectionLatencyUpdated = 4096
	}
}
