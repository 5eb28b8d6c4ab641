/*
 * Maps host action names to YFiDataService calls. Query actions return a double or a string, and
 * non-query actions take a double or a string parameter. Exceptions raised inside each switch are
 * caught and discarded, so callers get whatever value had been set before the failure, and
 * unmatched names fall through to a default case.
 */
using System;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.Plugin
{
    public class YFiHPSDK : DeviceSDK
    {
        private YFiDataService dataService;

        public YFiHPSDK(YFiDataService service)
        {
            dataService = service;
        }

        public override string GetActions()
        {
            // The action list comes from the static GetActions helper applied to the
            // YFiDataService type rather than to the stored instance.
            return YFiDataService.GetActions(typeof(YFiDataService));
        }

        public override void InvokeQueryAction(string actionName, out double returnValue)
        {
            returnValue = 0;
            try
            {
                // Every action name, GetXAxisVoltage included, yields 0.
                switch (actionName)
                {
                    case "GetXAxisVoltage":
                        break;
                    default:
                        returnValue = 0;
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public override void InvokeQueryAction(string actionName, out string returnValue)
        {
            returnValue = "";
            string param = "";

            // Any name containing GetLogFile carries its argument after a comma, so
            // "GetLogFile,abc" sets param to "abc". The name therefore has to include a comma,
            // because this split runs outside the try.
            if (actionName.Contains("GetLogFile"))
            {
                param = actionName.Split(',')[1];
                actionName = "GetLogFile";
            }

            try
            {
                switch (actionName)
                {
                    case "GetSettingsString":
                        returnValue = dataService.GetSettingsString();
                        break;
                    case "GetLogFile":
                        returnValue = dataService.GetLogFile(param);
                        break;
                    case "GetPOH":
                        returnValue = dataService.GetPOH();
                        break;
                    default:
                        // Unrecognized names return "Invalid", while a service call that throws
                        // leaves the value as the empty string.
                        returnValue = "Invalid";
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public override void InvokeNonQueryAction(string actionName, double paramValue)
        {
            try
            {
                switch(actionName)
                {
                    // paramValue is not used; only WriteTimeOverlap has any effect.
                    case"WriteTimeOverlap":
                        dataService.WriteTimeOverlapReference();
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public override void InvokeNonQueryAction(string actionName, string strParams)
        {
            try
            {
                switch (actionName)
                {
                    case "SetSettingsString":
                        // strParams is passed through unchanged, WriteTimeOverlap ignores it, and
                        // unknown names do nothing.
                        dataService.SetSettingsString(strParams);
                        break;
                    case "WriteTimeOverlap":
                        dataService.WriteTimeOverlapReference();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
            }

        }

    }
}
