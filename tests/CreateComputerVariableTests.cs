/*
 * Runs CreateComputerVariable through OpalisHost against the in-memory site TEST and checks what
 * it declares, stores and reports. xUnit builds a new instance for each test, and its constructor
 * connects and calls Design so the inputs exist before any Run. The stub keeps sites in a static
 * dictionary, so every test shares one TEST site, and each test uses its own machine name and
 * ResourceID so that Assert.Single never meets another test's records.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Opalis.QuickIntegrationKit;
using OpalisSCCMExtension;
using Xunit;

public class CreateComputerVariableTests
{
    readonly WqlConnectionManager site = new WqlConnectionManager();
    readonly CreateComputerVariable activity = new CreateComputerVariable { Settings = new ConnectionCredentials { SCCMSERVER = "TEST" } };
    readonly OpalisHost host = new OpalisHost();

    public CreateComputerVariableTests()
    {
        site.Connect("TEST", null, null);
        activity.Design(host);
    }

    /// <summary>
    /// Stores a computer, runs the activity once per pipe-separated string, then requires exactly
    /// one SMS_MachineSettings object for resourceId, so repeated runs must reuse it.
    /// </summary>
    IResultObject MachineSettingsOfNewComputer(string name, int resourceId, params string[] runs)
    {
        IResultObject computer = site.CreateInstance("SMS_R_System");
        computer["Name"].StringValue = name;
        computer["ResourceID"].IntegerValue = resourceId;
        computer.Put();
        foreach (string run in runs)
        {
            host.Run(activity, run.Split('|'));
        }
        return (IResultObject)Assert.Single(site.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_MachineSettings WHERE ResourceID = '" + resourceId + "'"));
    }

    [Fact]
    public void DesignDeclaresInputsAndOutputs()
    {
        // Run fills inputs by position, so the pipe fields in the tests below follow this order.
        Assert.Equal(new[] { "Variable Type", "Variable Name", "Variable Value", "Machine Name", "Source Site", "Locale ID" }, host.Inputs.Keys);
        Assert.Equal(new object[] { "String", "Integer", "Boolean" }, host.Inputs["Variable Type"].ListValues);
        Assert.Equal(new[] { "Variable Name", "Variable Value", "Machine Name" }, host.Outputs);
    }

    [Fact]
    public void ExecuteAddsStringVariableInNewMachineSettings()
    {
        IResultObject settings = MachineSettingsOfNewComputer("PC01", 1, "String|OSDComputerName|WS-01|PC01|ABC|1033");
        Assert.Equal("ABC", settings["SourceSite"].StringValue);
        Assert.Equal(1033, settings["LocaleID"].IntegerValue);
        IResultObject variable = Assert.Single(settings.GetArrayItems("MachineVariables"));
        Assert.Equal("OSDComputerName", variable["Name"].StringValue);
        Assert.Equal("WS-01", variable["Value"].StringValue);
        Assert.Equal(new[] { "Variable Name: OSDComputerName", "Variable Value: WS-01", "Machine Name: PC01" }, host.Published);
    }

    [Fact]
    public void ExecuteAppendsIntegerAndBooleanToExistingMachineSettings()
    {
        // IntegerValue and BooleanValue cast the stored object, so the values must be stored as
        // int 7 and bool true, not as text, and in run order.
        IResultObject settings = MachineSettingsOfNewComputer("PC02", 2, "Integer|Slot|7|PC02|ABC|1033", "Boolean|Joined|true|PC02|ABC|1033");
        Assert.Collection(settings.GetArrayItems("MachineVariables"),
            variable => Assert.Equal(7, variable["Value"].IntegerValue),
            variable => Assert.True(variable["Value"].BooleanValue));
    }

    [Fact]
    public void ExecuteFindsMachineNameWithQuoteAndBackslash()
    {
        // A quote ends a quoted WQL value and a backslash escapes one, so this computer is found
        // only if both are backslash-escaped, which the query parser undoes.
        IResultObject settings = MachineSettingsOfNewComputer(@"PC'0\3", 3, @"String|Name|Value|PC'0\3|ABC|1033");
        Assert.Single(settings.GetArrayItems("MachineVariables"));
    }

    [Fact]
    public void ExecuteReportsValueThatIsNoNumberAndAddsNothing()
    {
        IResultObject settings = MachineSettingsOfNewComputer("PC04", 4, "Integer|Slot|x|PC04|ABC|1033");
        // The first entry is one the activity reports itself with the summary Error; Run adds the
        // second when the exception escapes Execute.
        Assert.Equal(new[] { "Error: The input string 'x' was not in a correct format.", "Failed: The input string 'x' was not in a correct format." }, host.Errors);
        Assert.Empty(host.Published);
        Assert.Empty(settings.GetArrayItems("MachineVariables"));
    }
}
