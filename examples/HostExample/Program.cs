// Does Revit's part with the Revit API stand-in (stubs/RevitAPI) and no more: makes an application
// and an empty project document, starts the add-in's ribbon application, then runs the command
// whose ribbon button has the name given on the command line, and prints its Result and message.
using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension;

var application = new Application();
var document = new Document(application, "Project1", "");
document.AddElement(new ProjectInfo { Name = "Project1" });

var ribbon = new UIControlledApplication();
Console.WriteLine("OnStartup: " + new App().OnStartup(ribbon));
var buttons = ribbon.GetRibbonPanels("Add-Ins").SelectMany(p => p.GetItems()).OfType<PushButton>().ToList();
Console.WriteLine("Buttons: " + string.Join(", ", buttons.Select(b => b.ItemText)));

string name = args.Length > 0 ? args[0] : "Export";
PushButton button = buttons.FirstOrDefault(b => b.ItemText == name || b.Name == name);
if (button == null)
{
	Console.WriteLine("No button named " + name);
	return 1;
}

var command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
string message = "";
Result result;
try
{
	result = command.Execute(new ExternalCommandData(new UIApplication(application)), ref message, new ElementSet());
}
catch (Exception e)
{
	// Revit reports an exception thrown by a command and counts the command as failed.
	result = Result.Failed;
	message = e.GetType().Name + ": " + (e.InnerException ?? e).Message.Trim();
}
Console.WriteLine(button.ClassName + " -> " + result + (message.Length > 0 ? " (" + message + ")" : ""));
return 0;
