/*
 * Fills a grid with five entries instantiated from the "Clasification" resource when the scene
 * starts. Each added entry is reparented under this object with a reset local transform. The grid
 * is then asked to re-lay its children, and the scrolling panel's drag amount is set. Awake fills
 * in any grid or panel reference left unset in the inspector, so it must run before
 * AddClasification.
 */
using UnityEngine;

public class ClasificationGrid : MonoBehaviour {

    public UIGrid grid;
    public UIDraggablePanel draggablePanel;


    public void Awake ()
    {
        if (grid == null)
        {
            grid = GetComponent<UIGrid>();
        }
        if (draggablePanel == null)
        {
            draggablePanel = GameObject.Find("Clasification Panel").GetComponent<UIDraggablePanel>();
        }
    }

	public void Start () 
	{
        for (int i = 0; i < 5; ++i)
        {
            AddClasification();
        }
	}

    public bool AddClasification()
    {
        bool classificationAdded = false;
        GameObject go = (GameObject)Instantiate(Resources.Load("Clasification"));
        if (go != null)
        {
            // Reparent first, then reset position, rotation and scale, so the entry takes the
            // grid's local space.
            go.transform.parent = this.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            classificationAdded = true;
        }
        // These steps run even when no entry was created. The second SetDragAmount call repeats
        // the first with its last argument set to true.
        grid.repositionNow = true;
        draggablePanel.SetDragAmount(0.05f, 0, false);
        draggablePanel.SetDragAmount(0.05f, 0, true);
        

        return classificationAdded;
    }
}
