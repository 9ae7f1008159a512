using System;
using System.Collections.Generic;
using Opalis.QuickIntegrationKit;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace OpalisSCCMExtension
{
    /// <summary>
    /// Create Computer Variable
    /// </summary>
    [OpalisObject("Create Computer Variable")]
    public class CreateComputerVariable : IOpalisObject
    {
        ConnectionCredentials settings;

        [OpalisConfiguration()]
        public ConnectionCredentials Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        //Connection values
        string userName = string.Empty;
        string password = string.Empty;
        string domain = string.Empty;
        string SCCMServer = string.Empty;

        public void Design(IOpalisDesigner designer)
            {
                designer.AddInput("Variable Type").WithListBrowser(new object[] { "String", "Integer", "Boolean"});
                designer.AddInput("Variable Name");
                designer.AddInput("Variable Value");
                designer.AddInput("Machine Name");
                designer.AddInput("Source Site");
                designer.AddInput("Locale ID");

                designer.AddOutput("Variable Name");
                designer.AddOutput("Variable Value");
                designer.AddOutput("Machine Name");
            }

            public void Execute(IOpalisRequest request, IOpalisResponse response)
            {
                //Credentials
                SCCMServer = Settings.SCCMSERVER;
                userName = Settings.UserName;
                password = settings.Password;

                string VariableType = request.Inputs["Variable Type"].AsString();
                string MachineName = request.Inputs["Machine Name"].AsString();
                string Name = request.Inputs["Variable Name"].AsString();
                string Value = request.Inputs["Variable Value"].AsString();
                string SourceSite = request.Inputs["Source Site"].AsString();
                int LocaleId = request.Inputs["Locale ID"].AsInt32();

                WqlConnectionManager connection = new WqlConnectionManager();

                try
                {
                    int ResourceID = 0;
                    string strResourceID = string.Empty;

                    //Connect to SCCM Server
                    connection.Connect(SCCMServer, userName, password);

                    //Get the resource ID from the computer name 
                    string query = "SELECT * FROM SMS_R_System where  Name='" + EscapeWql(MachineName) + "'";
                    IResultObject results = connection.QueryProcessor.ExecuteQuery(query);

                    // The body runs once per matching system record. If no computer matches,
                    // nothing is written or published and no error is raised. If several match,
                    // each gets the variable and the outputs are published once per match.
                    foreach (IResultObject result in results)
                    {
                        //set the resource ID and convert to a string
                        ResourceID = result["ResourceID"].IntegerValue;
                        strResourceID = ResourceID.ToString();

                        IResultObject resultObj = null;

                        //Query to see if a machine settings instance exists first
                        IResultObject ms = connection.QueryProcessor.ExecuteQuery("Select * from SMS_MachineSettings Where resourceID ='" + strResourceID + "'");

                        //Grab the found item and set 
                        foreach (IResultObject o in ms)
                        {
                            // If more than one settings instance is returned, the last one is
                            // used.
                            resultObj = o;
                        }

                        //If no machine settings instance found then create a new instance and set the settings
                        if (resultObj == null)
                        {
                            // Source Site and Locale ID are applied only when a new settings
                            // instance is created. An existing instance keeps its own values.
                            resultObj = connection.CreateInstance("SMS_MachineSettings");
                            resultObj["ResourceID"].IntegerValue = ResourceID;
                            resultObj["SourceSite"].StringValue = SourceSite;
                            resultObj["LocaleID"].IntegerValue = LocaleId;

                            //Put to commits the changes to the resource, but Get needed to be able to reload it.
                            resultObj.Put();
                            resultObj.Get();
                        }//If settings instance found then get it so we can work with it
                        else
                        {
                            resultObj.Get();
                        }

                        //Retrieve the machine variables array
                        List<IResultObject> nameValuePairs = resultObj.GetArrayItems("MachineVariables");

                        //Create a new machine variable instance
                        IResultObject newNVP = connection.CreateEmbeddedObjectInstance("SMS_MachineVariable");
                        newNVP["Name"].StringValue = Name;

                        // For any other type the Value property is never set, but the variable is
                        // still added.
                        switch (VariableType)
                        {
                            case "String":
                                {
                                    //Set the value
                                    newNVP["Value"].StringValue = Value;
                                    break;
                                }
                            case "Integer":
                                {
                                    //Set the value
                                    newNVP["Value"].IntegerValue = Convert.ToInt32(Value);
                                    break;
                                }
                            case "Boolean":
                                {
                                    //Set the value
                                    newNVP["Value"].BooleanValue = Convert.ToBoolean(Value);
                                    break;
                                }
                            default: break;
                        }

                        newNVP["IsMasked"].BooleanValue = false;

                        //Add to list 
                        nameValuePairs.Add(newNVP);
                        //Set the new array of Machine variables
                        resultObj.SetArrayItems("MachineVariables", nameValuePairs);
                        //call put to commit the resource
                        resultObj.Put();
                        response.Publish("Variable Name", Name);
                        // The input text is published as entered, not the converted value.
                        response.Publish("Variable Value", Value);
                        response.Publish("Machine Name", MachineName);
                    }
                }
                catch (Exception e)
                {
                    response.ReportErrorEvent("Error", e.Message);
                    // The error event is reported first, then the exception is rethrown so the
                    // caller also sees the failure. The finally block still closes the connection.
                    throw;
                }

                finally
                {
                    connection.Close();
                    connection.Dispose();
                }
            }

            //Escape a value for use inside a quoted WQL string
            private static string EscapeWql(string value)
            {
                // A null machine name becomes an empty string, so the query then looks for
                // Name=''.
                if (value == null)
                {
                    return string.Empty;
                }
                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again. O'Brien becomes O\'Brien and a\b becomes a\\b.
                return value.Replace("\\", "\\\\").Replace("'", "\\'");
            }

    }
}
