/*
 * Runs an object of type T inside its own app domain, so the rest of the add-in works with it
 * through a remoting proxy. The constructor builds the domain, creates T there and logs each step
 * under the module tag. Dispose unloads the domain, and after that Value can no longer be used.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Policy;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
	/// <summary>
	/// Creates an app domain, and loads the specified MarshalByRefObject into
	/// it, then provides access to it.
	/// </summary>
	public sealed class DomainIsolator<T> : IDisposable where T : MarshalByRefObject
	{
		private AppDomain _domain;
		
		private const string modCode = "DI";

		public DomainIsolator()
		{
			SharedData.Log.AddLine("Constructing Domain Isolator", modCode, true);
			// The new domain resolves assemblies from the folder that holds the add-in's own
			// assembly, so T and its dependencies load from there.
			var setup = new AppDomainSetup
			{
				ApplicationBase = Path.GetDirectoryName(typeof(DomainExporter).Assembly.Location)
			};
			SharedData.Log.AddLine("Application Base: " + setup.ApplicationBase, modCode, true);

			var evidence = new Evidence();
			evidence.AddHostEvidence(new Zone(SecurityZone.MyComputer));

			SharedData.Log.AddLine("Creating Domain", modCode, true);
			_domain = AppDomain.CreateDomain("Isolated:" + Guid.NewGuid(), evidence, setup);
			SharedData.Log.AddLine("Constructed: " + _domain.FriendlyName, modCode, true);

			Type t = typeof(T);
			try {
				SharedData.Log.AddLine("Isolator Domain:\r\n" + SharedData.GetDomainLoadedData(_domain), modCode, true);
				SharedData.Log.AddLine("Create and Unwrap", modCode, true);
				// T derives from MarshalByRefObject, so the unwrapped value is a proxy and calls
				// on it run in the isolated domain.
				Value = (T) _domain.CreateInstanceAndUnwrap(t.Assembly.FullName, t.FullName);
				SharedData.Log.AddLine("Success", modCode, true);
				SharedData.Log.AddLine("Isolator Domain after Unwrap:\r\n" + SharedData.GetDomainLoadedData(_domain), modCode, true);
			}
			catch (Exception e) {
				SharedData.Log.AddLine("Exception during create and unwrap:\n" + e, modCode, true);
			}
		}

		public T Value { get; }

		public void Dispose()
		{
			// Dispose sets _domain to null, so a second call returns here.
			if(_domain == null) {
				return;
			}
			SharedData.Log.AddLine("Disposing domain: " + _domain.FriendlyName, modCode, true);
			AppDomain.Unload(_domain);
			_domain = null;
		}
	}
}
