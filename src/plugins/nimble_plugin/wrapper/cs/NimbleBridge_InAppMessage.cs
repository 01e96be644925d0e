using System.Runtime.InteropServices;

/// <summary>
/// Holds no state. GetComponent returns a new instance each time, and all instances make the same
/// native call.
/// </summary>
public class NimbleBridge_InAppMessage
{
	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_InAppMessage_showInAppMessage();

	NimbleBridge_InAppMessage() {}

	/// <summary>
	/// In-App Message UI Component.
	/// </summary>
	/// <returns>
	///   A new instance of the component. 
	/// </returns>
	public static NimbleBridge_InAppMessage GetComponent()
	{
		return new NimbleBridge_InAppMessage();
	}

	public void ShowInAppMessage()
	{
		NimbleBridge_InAppMessage_showInAppMessage();
	}
}
