// Stand-in for the Revit API, not the real thing: the host application's version, user and open
// documents.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
	public class Application
	{
		private readonly List<Document> _documents = new List<Document>();

		public string VersionName { get; set; } = "Autodesk Revit 2020";
		public string VersionNumber { get; set; } = "2020";
		public string VersionBuild { get; set; } = "20190327_2315(x64)";
		public string SubVersionNumber { get; set; } = "2020";
		public LanguageType Language { get; set; } = LanguageType.English_USA;
		public string Username { get; set; } = "user";

		/// <summary>The documents made with this application, in the order they were made.</summary>
		public IList<Document> Documents => _documents;

		/// <summary>The document UIApplication.ActiveUIDocument shows: the first one made, unless set.</summary>
		public Document ActiveDocument { get; set; }

		internal void AddDocument(Document doc)
		{
			_documents.Add(doc);
			if(ActiveDocument == null) ActiveDocument = doc;
		}
	}

	public class ControlledApplication
	{
		internal ControlledApplication(Application app) { Application = app; }
		internal Application Application { get; }
		public string VersionName => Application.VersionName;
		public string VersionNumber => Application.VersionNumber;
		public string VersionBuild => Application.VersionBuild;
		public LanguageType Language => Application.Language;
	}
}

namespace Autodesk.Revit.Attributes
{
	using System;

	public enum TransactionMode { Automatic = 0, Manual = 1, ReadOnly = 2 }
	public enum RegenerationOption { Automatic = 0, Manual = 1 }
	public enum JournalingMode { UsingCommandData = 0, NoCommandData = 1 }

	[AttributeUsage(AttributeTargets.Class)]
	public class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode) { Mode = mode; }
		public TransactionMode Mode { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RegenerationAttribute : Attribute
	{
		public RegenerationAttribute(RegenerationOption option) { Option = option; }
		public RegenerationOption Option { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class JournalingAttribute : Attribute
	{
		public JournalingAttribute(JournalingMode mode) { Mode = mode; }
		public JournalingMode Mode { get; }
	}
}
