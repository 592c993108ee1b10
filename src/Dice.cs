/*
 * Maps a die roll to a question category and asks a RandomQuestion component for a question in it.
 * InitQuestions must run first, because it finds the generator and fills categories with the
 * parsed "bit" value of each questioncategory object. Tirada uses the roll as an index into that
 * array. SelectedCategory does the reverse lookup, from a category value back to its slot.
 */
using UnityEngine;

public class Dice : MonoBehaviour
{
    RandomQuestion generador;
	int[] categories;
    GameObject gDado;

    public void InitQuestions()
	{
		generador = GameObject.Find("MenuPlayingScreen").GetComponent<RandomQuestion>();
		
		// ------------------ ahora los temas
        System.Collections.Generic.List<string> table = GameInfo.instance.GameObjects.GetProgIdsByType("questioncategory") as System.Collections.Generic.List<string>;
		
		// A slot stays 0 when its object or its info dictionary is missing.
		categories = new int[table.Count];
		for(int i=0;i< table.Count;i++)
		{
			BackendGameObjectInfo tableInfo = GameInfo.instance.GameObjects[table[i]]; 
			
	        if(tableInfo != null)
	        {
	            System.Collections.Generic.Dictionary<string, object> tableConfig = tableInfo["info"] as System.Collections.Generic.Dictionary<string, object>;
			
	            if(tableConfig != null)
	            {
	                string numberString = (string) tableConfig["bit"];
	                categories[i] = System.Int32.Parse (numberString);
	            }
	        }
		}
	}
	
    public void Reset()
    {
        generador.Reset();
    }
	
	public Question Tirada(int max, bool isBot)
	{
		// With int bounds Range leaves out max, so dado runs from 0 to max-1. max must not be
		// larger than categories.Length, or the index on categories throws.
		int dado = UnityEngine.Random.Range(0, max);
		if(!isBot)
		{
			if(gDado == null)
			{
				gDado = GameObject.Find ("dado");
			}

			gDado.GetComponent<SlotAnimation>().Stop(dado);
		}

		return generador.NewQuestion(categories[dado], dado);
	}
	public Question SelectedCategory(int cat)
	{
		// If several slots hold cat, the last one wins. If none does, pos stays 0.
		int pos = 0;
		for(int i=0;i< categories.Length;i++)
		{
			if(cat == categories[i])
			{
				pos = i;
			}
		}
		return generador.NewQuestion(cat, pos);
	}
	
    public string GetLevel()
    {
        return generador.GetLevel();
    }
}
