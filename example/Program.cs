// Does the Opalis host's part: site SCCM01 holds a computer for each argument, and each line of standard input is one run.
using System;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Opalis.QuickIntegrationKit;
using OpalisSCCMExtension;

WqlConnectionManager connection = new WqlConnectionManager();
connection.Connect("SCCM01", "admin", "secret");
for (int i = 0; i < args.Length; i++)
{
    IResultObject computer = connection.CreateInstance("SMS_R_System");
    computer["Name"].StringValue = args[i];
    computer["ResourceID"].IntegerValue = i + 1;
    computer.Put();
}

CreateComputerVariable activity = new CreateComputerVariable();
activity.Settings = new ConnectionCredentials { SCCMSERVER = "SCCM01", UserName = "admin", Password = "secret" };
OpalisHost host = new OpalisHost();
activity.Design(host);
string line;
while ((line = Console.ReadLine()) != null)
{
    host.Run(activity, line.Split('|'));
    Console.WriteLine(line);
    foreach (string report in host.Errors)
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
