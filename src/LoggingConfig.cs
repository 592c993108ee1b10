using UnityEngine;
using Severity = Logging.Severity;

/// Configuración de logging en el grafo de la escena.
/// Unity no serializa las propiedades estáticas. Para dar acceso sencillo al Severity configurado se emplea una propiedad serializable y sincronizada 
/// con el Logging.LogSeverity.
public class LoggingConfig : MonoBehaviour
{
    // --- Constante de instancia del game object ---
    private static string GAMEOBJECT_INSTANCE = "_LoggingConfig";

    //--- Singletone ---
    private static LoggingConfig instance;
    /// <summary>
    /// Created on first access when none exists: a new game object named GAMEOBJECT_INSTANCE
    /// receives the component, so callers always get a non-null instance.
    /// </summary>
    public static LoggingConfig Instance 
    {
        get
        {
            // Reemplazo de Singleton genérico
            if (instance == null)
            {
                GameObject gameObject = new GameObject(GAMEOBJECT_INSTANCE);
                gameObject.AddComponent<LoggingConfig>();
                instance = gameObject.GetComponent<LoggingConfig>();
            }

            return instance;
        }
    }
    
    //--- Configuración ---
    public Severity severity = Severity.Warning;
    private Severity configSeverity = Severity.Warning;


    //--- Ciclo de vida --- 
    
    private void Awake()
    {
        // Pushes the inspector value into Logging.LogSeverity at startup so the global level
        // matches the scene before any Update runs.
        this.SetSeverity(this.severity);
    }

    /// <summary>
    /// Polling is needed because Unity does not serialize static properties; a change made in the
    /// inspector only reaches Logging.LogSeverity through this comparison.
    /// </summary>
    private void Update()
    {
        // Comprobamos si la configuración ha cambiado
        if (this.configSeverity != this.severity)
        {
            this.SetSeverity(this.severity);
        }
    }

    // --- Lógica de negocio ---

    public void SetSeverity(string severity)
    {
        // If the parse fails, severity keeps its old value; the new one is applied on the next
        // Update, not right away.
        Severity parsedSeverity = Severity.All;
        if (SecureEnum.TryParse<Severity>(typeof(Severity), severity, out parsedSeverity))
        {
            // Actualizamos serializamos el nuevo valor
            this.severity = parsedSeverity;
        }
    }

    /// Actualiza el Logging.LogSeverity y configSeverity
    private void SetSeverity(Severity severity)
    {
        Logging.LogSeverity = severity;
        this.configSeverity = severity;
    }
}
