// The Opalis host's part: a computer on site SCCM01 for each argument, a run for each input line.
using System;
using System.Linq;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Opalis.QuickIntegrationKit;
using OpalisSCCMExtension;

WqlConnectionManager connection = new WqlConnectionManager();
connection.Connect("SCCM01", null, null);
// Each computer gets ResourceID i + 1, so arguments PC01 PC02 become IDs 1 and 2, and the last
// loop finds each argument's settings by that same number.
for (int i = 0; i < args.Length; i++)
{
    IResultObject computer = connection.CreateInstance("SMS_R_System");
    computer["Name"].StringValue = args[i];
    computer["ResourceID"].IntegerValue = i + 1;
    computer.Put();
}

CreateComputerVariable activity = new CreateComputerVariable { Settings = new ConnectionCredentials { SCCMSERVER = "SCCM01" } };
OpalisHost host = new OpalisHost();
// Design must come before Run, which fills the inputs Design declared by their position.
activity.Design(host);
string line;
while ((line = Console.ReadLine()) != null)
{
    // A line's fields go to the inputs in declared order, e.g.
    // String|OSDComputerName|WS-01|PC01|ABC|1033 for type, name, value, machine, site and locale.
    host.Run(activity, line.Split('|'));
    Console.WriteLine(line);
    // Run clears both lists first, so only this line's reports show, with errors before published
    // values.
    foreach (string report in host.Errors.Concat(host.Published))
    {
        Console.WriteLine("  " + report);
    }
}

for (int i = 0; i < args.Length; i++)
{
    foreach (IResultObject settings in connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_MachineSettings WHERE ResourceID = '" + (i + 1) + "'"))
    {
        foreach (IResultObject variable in settings.GetArrayItems("MachineVariables"))
        {
            Console.WriteLine(args[i] + ": " + variable["Name"].StringValue + " = " + variable["Value"].StringValue);
        }
    }
}
