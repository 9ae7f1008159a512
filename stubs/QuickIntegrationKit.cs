// Stand-in for the Opalis Quick Integration Kit, with OpalisHost playing the Opalis host.
using System;
using System.Collections.Generic;

namespace Opalis.QuickIntegrationKit
{
    public class OpalisObjectAttribute : Attribute
    {
        /// <summary>
        /// The name is dropped here; in the Quick Integration Kit it names the activity shown in
        /// Opalis.
        /// </summary>
        public OpalisObjectAttribute(string name) { }
    }

    public class OpalisConfigurationAttribute : Attribute { }

    public interface IOpalisObject
    {
        void Design(IOpalisDesigner designer);
        void Execute(IOpalisRequest request, IOpalisResponse response);
    }

    public interface IOpalisDesigner
    {
        OpalisInput AddInput(string name);
        void AddOutput(string name);
    }

    public interface IOpalisRequest
    {
        OrderedDictionary<string, OpalisInput> Inputs { get; }
    }

    public interface IOpalisResponse
    {
        void ReportErrorEvent(string summary, string details);
        void Publish(string name, string value);
    }

    public class OpalisInput
    {
        public object[] ListValues { get; private set; }
        public string Value { get; set; }

        public void WithListBrowser(object[] values) => ListValues = values;
        public string AsString() => Value;
        public int AsInt32() => Convert.ToInt32(Value);
    }

    public class OpalisHost : IOpalisDesigner, IOpalisRequest, IOpalisResponse
    {
        public OrderedDictionary<string, OpalisInput> Inputs { get; } = [];
        public List<string> Outputs { get; } = [];
        public List<string> Errors { get; } = [];
        public List<string> Published { get; } = [];

        public OpalisInput AddInput(string name) => Inputs[name] = new OpalisInput();
        public void AddOutput(string name) => Outputs.Add(name);
        public void ReportErrorEvent(string summary, string details) => Errors.Add(summary + ": " + details);
        public void Publish(string name, string value) => Published.Add(name + ": " + value);

        // One run, with a value for each declared input in their order
        public void Run(IOpalisObject activity, params string[] values)
        {
            Errors.Clear();
            Published.Clear();
            for (int i = 0; i < values.Length; i++)
            {
                Inputs.GetAt(i).Value.Value = values[i];
            }
            try
            {
                activity.Execute(this, this);
            }
            catch (Exception e)
            {
                Errors.Add("Failed: " + e.Message);
            }
        }
    }
}
