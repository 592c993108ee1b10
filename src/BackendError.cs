/*
 * Holds one error's code, type, message and context. Set fills these from a response dictionary,
 * taking each missing field from the UNKNOWN entry of BackendErrorsEnum, and ToString renders them
 * for logs.
 */
using System.Collections.Generic;

public class BackendError
{
    private const string KEY_CODE = "code";
    private const string KEY_TYPE = "type";
    private const string KEY_MESSAGE = "message";
    public BackendError()
    {
        context = new DictionaryObject<string>();
        Reset();
    }

    public bool isSet { get; private set; }
    public int code{ get; private set; }
    public string type{ get; private set; }
    public string message { get; private set; }
    public DictionaryObject<string> context { get; private set; }

    public void Reset()
    {
        // Clears isSet and the context; code, type and message keep their values.
        isSet = false;
        context.Clear();
    }

    /// <summary>
    /// Set does not call Reset, so context entries from an earlier Set stay and new ones are added
    /// beside them.
    /// </summary>
    public void Set(Dictionary<string, object> values, Dictionary<string, object> context = null)
    {
        isSet = true;
        int codeAux = BackendErrorsEnum.GetErrorEnum(BackendErrorsTypes.UNKNOWN).code;
        if(values.ContainsKey(KEY_CODE))
        {
            int aux=0;
            // The value is parsed from its text, so both 42 and "42" give code 42; a non-numeric
            // value keeps the unknown code.
            if(int.TryParse(values[KEY_CODE].ToString(), out aux))
                codeAux = aux;
        }
        code = codeAux;

        string typeAux = BackendErrorsEnum.GetErrorEnum(BackendErrorsTypes.UNKNOWN).type;
        if (values.ContainsKey(KEY_TYPE))
            typeAux = values[KEY_TYPE].ToString();
        type = typeAux;

        string messageAux = BackendErrorsEnum.GetErrorEnum(BackendErrorsTypes.UNKNOWN).message;
        if (values.ContainsKey(KEY_MESSAGE))
            messageAux = values[KEY_MESSAGE].ToString();
        message = messageAux;
        if(context != null)
        {
            foreach(var pair in context)
            {
                this.context.Add(pair.Key, pair.Value);
            }
        }
    }
    public override string ToString ()
    {
        return string.Format ("[BackendError: isSet={0}, code={1}, type={2}, message={3}, context={4}]", isSet, code, type, message, context);
    }
}
