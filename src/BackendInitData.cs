/*
 * Reads url, port and version from a parameter dictionary into public fields, giving
 * SecureDictionaryAccesor null, 0 and an empty string as fallbacks; the constructor and
 * SetParameters do the same, so an object can be refilled later.
 */
using System;
using System.Collections.Generic;

public class BackendInitData 
{
    public const string PARAMETER_URL = "url", PARAMETER_PORT="port", PARAMETER_VERSION="version";
    
    public string Url;
    public int Port;
    public string Version;


    public BackendInitData(Dictionary<string, object> parameters = null)
    {
        SetParameters(parameters);
    }

    public void SetParameters(Dictionary<string, object> parameters = null)
    {
        Url = SecureDictionaryAccesor.GetValue<string>(parameters, PARAMETER_URL, null);
        Port = SecureDictionaryAccesor.GetValue<int>(parameters, PARAMETER_PORT, 0);
        Version = SecureDictionaryAccesor.GetValue<string>(parameters, PARAMETER_VERSION, string.Empty);
    }
}
