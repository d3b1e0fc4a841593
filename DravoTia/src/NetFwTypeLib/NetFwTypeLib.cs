/*
 * Declares the Windows Firewall COM types the agent uses to add rules. TypeIdentifier lets these
 * local declarations stand in for the same types in the firewall type library.
 */
namespace NetFwTypeLib;

[global::System.Runtime.InteropServices.ComImport]
[global::System.Runtime.InteropServices.Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
[global::System.Runtime.InteropServices.TypeIdentifier]
public interface INetFwRules : global::System.Collections.IEnumerable
{
	void _VtblGap1_1();
	/// <summary>
	/// The runtime calls this through the vtable slot after the Count getter that the gap stands for.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
	[global::System.Runtime.InteropServices.DispId(2)]
	void Add([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] INetFwRule rule);
}

[global::System.Runtime.InteropServices.TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
public enum NET_FW_ACTION_
{
	/// <summary>
	/// Values come from declaration order (block 0, allow 1, max 2), so reordering changes what COM
	/// receives.
	/// </summary>
	NET_FW_ACTION_BLOCK,
	NET_FW_ACTION_ALLOW,
	NET_FW_ACTION_MAX
}
