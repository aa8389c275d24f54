/*
 * Creates T inside a fresh AppDomain, exposes it through Value as a proxy that crosses domains,
 * and unloads that domain on Dispose.
 */
using System;

namespace DORRENO.Common.Excel
{
    public sealed class DomainIsolator<T> : IDisposable
    where T : MarshalByRefObject
    {
        private AppDomain _domain;
        private T _value;

        public DomainIsolator()
        {
            _domain = AppDomain.CreateDomain("Isolated:" + Guid.NewGuid(), null,
            AppDomain.CurrentDomain.SetupInformation);

            Type type = typeof(T);
            // T derives from MarshalByRefObject, so this returns a proxy rather than a copy.
            _value = (T)_domain.CreateInstanceAndUnwrap(
            type.Assembly.FullName, type.FullName);
        }

        public T Value { get { return _value; } }

        public void Dispose()
        {
            if (_domain != null)
            {
                AppDomain.Unload(_domain);
                // Nulling the field makes a second Dispose do nothing.
                _domain = null;
            }
        }
    }
}
