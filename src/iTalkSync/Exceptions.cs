using System;

namespace iTalkSync
{
    public class BonjourNotInstalledException : Exception { }
    public class BonjourWontStartException : Exception { }
    public class MemoryMappingFailedException : Exception { }
    public class MutexCreationFailedException : Exception { }
    public class EventOpenFailedException : Exception { }
    public class BadInstallException : Exception { }
}
