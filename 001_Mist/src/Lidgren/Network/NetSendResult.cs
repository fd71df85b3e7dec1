namespace Lidgren.Network
{
	/// <summary>
	/// Indicates the result of sending a message
	/// </summary>
	public enum NetSendResult
	{
		/// <summary>
		/// Connection not yet established; message queued to be sent when connection has been established
		/// </summary>
		FailedNotConnected,
		/// <summary>
		/// Message sent
		/// </summary>
		Sent,
		/// <summary>
		/// Message queued to be sent later
		/// </summary>
		Queued,
		/// <summary>
		/// Message dropped due to full send buffers
		/// </summary>
		Dropped
	}
}
