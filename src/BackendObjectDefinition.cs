/*
 * Identifies a catalogue object for a request, either by a numeric id or by progId and community,
 * and ToParameters turns it into the request parameters.
 */
using System.Collections.Generic;

/// <summary>
/// Names a catalogue object either by id or by progId within a community.
/// </summary>
public class BackendObjectDefinition
{
    public BackendObjectDefinition(int id)
    {
        Id = id;
    }

    public BackendObjectDefinition(string progId, string community)
    {
        // int.MinValue marks the id as unset on this path, because this object is named by progId
        // instead.
        Id = int.MinValue;
        ProgId = progId;
        Community = community;
    }

    public int Id { get; private set; }

    public string ProgId { get; private set; }

    public string Community { get; private set; }

    public Dictionary<string, string> ToParameters()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        // A non-null ProgId wins and objectId is left out: (5) gives {objectId:"5"}, while
        // ("a","c") gives {progId:"a", community:"c"}.
        if (ProgId != null)
        {
            parameters["progId"] = ProgId;
            parameters["community"] = Community;
        }
        else
        {
            parameters["objectId"] = Id.ToString();
        }
        return parameters;
    }
}
