/*
 * Paired Lock and Unlock calls; as an IDisposable it can also be scoped with using.
 */
namespace DocumentCapture
{
    using System;

    public interface IImageDatabaseLock : IDisposable
    {
        void Lock();
        
        void Unlock();
    }
}
