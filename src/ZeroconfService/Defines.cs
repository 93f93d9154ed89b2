/*
 * Declares DNS service discovery constants: the Internet record class, combinable flag bits, and
 * record type codes such as PTR, TXT and SRV.
 */
namespace ZeroconfService
{
	#region DNSService
	enum DNSServiceClass : ushort
	{
		kDNSServiceClass_IN = 1
	}

	/// <summary>
	/// Each value is a separate bit, so several can be OR-ed into one uint.
	/// </summary>
	enum DNSServiceFlags : uint
	{
		kDNSServiceFlagsMoreComing     = 0x1,
		kDNSServiceFlagsAdd            = 0x2,
		kDNSServiceFlagsDefault        = 0x4,
		kDNSServiceFlagsNoAutoRename   = 0x8,
		kDNSServiceFlagsBrowseDomains  = 0x40,
		kDNSServiceFlagsRegistrationDomains = 0x80,
		kDNSServiceFlagsLongLivedQuery = 0x100
	}

	enum DNSServiceType : ushort
	{
		kDNSServiceType_A	 = 1,
		kDNSServiceType_PTR  = 12,
		kDNSServiceType_TXT  = 16,
		kDNSServiceType_SRV  = 33,
		kDNSServiceType_ANY  = 255
	}
	#endregion
}
