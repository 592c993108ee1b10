/*
 * Loads the question and response tables for the current language at wake, keeps the questions
 * whose level bit overlaps the current level bit, and hands out copies of randomly picked ones.
 * Categories are bit flags: two parallel arrays pair each category bit with the sprite shown on
 * the "categoryImage" object. Both NewQuestion overloads record the name of each question they
 * hand out in removedQuestions, so it is not picked again until the pool is emptied, Reset is
 * called or LoadCategory restores it. Decode rebuilds a question received as JSON from the stored
 * question with the same name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Text.RegularExpressions;

public class RandomQuestion : MonoBehaviour
{
    string level;
    /// <summary>
    /// Sprite names, index-aligned with categories: both come from the same category object at the
    /// same position.
    /// </summary>
    string[] categoriesImages;
    /// <summary>
    /// Category bits; null until SetCategories runs, and that null check is its only run-once
    /// guard.
    /// </summary>
    int[] categories;
    /// <summary>
    /// Bit of the current level, or -1 when GetLevelBit finds no matching level.
    /// </summary>
    int bitLevelActual;

    List<Question> lQuestions = new List<Question> ();
    /// <summary>
    /// Names of questions already handed out; duplicates are possible because DeleteQuestion never
    /// checks.
    /// </summary>
    List<string> removedQuestions = new List<string>();

    /// <summary>
    /// Raw JSON objects keyed by progid; LoadQuestions reads them after LoadFromAsset fills them.
    /// </summary>
    Dictionary<string, Dictionary<string,object>> progidToQuestion;
    Dictionary<string, Dictionary<string,object>> progidToResponse;

    GameObject iconQuestionCategory;

    void Awake()
    {
        // Both maps must exist before the coroutine starts, because the asset loader writes into
        // them.
        progidToQuestion = new Dictionary<string, Dictionary<string,object>>();
        progidToResponse = new Dictionary<string, Dictionary<string,object>>();
        // Questions are filtered by bitLevelActual, which SFSController.Awake has set through
        // SetLevel by now: the scene's manager wakes before MenuPlayingScreen, whose other
        // components read its game mode in their own Awake.
        StartCoroutine(InitQuestionTest(() => LoadQuestions()));
    }

    /// <summary>
    /// A category without an info object keeps bit 0, which overlaps no question bit, so its icon
    /// is never picked by the bit tests.
    /// </summary>
    void SetCategories()
    {
        if (categories == null)
        {
            iconQuestionCategory = GameObject.Find("categoryImage");
            List<string> cats = GameInfo.instance.GameObjects.GetProgIdsByType ("questioncategory") as List<string>;
            categoriesImages = new string[cats.Count];
            categories = new int[cats.Count];
            for (int i = 0; i < cats.Count; i++) {
                BackendGameObjectInfo cat = GameInfo.instance.GameObjects [cats [i]];
                string str_sprite = cat ["sprite"] as string;
                categoriesImages [i] = str_sprite;
                Dictionary<string,object> info = cat ["info"] as Dictionary<string,object>;
                if (info != null) {
                    string bit = info ["bit"] as string;
                    categories [i] = int.Parse (bit);
                }
             }
        }
    }

    /// <summary>
    /// The bit is only used while LoadQuestions filters, so changing the level after loading leaves
    /// the loaded questions as they are.
    /// </summary>
    public void SetLevel (string l)
    {
        level = l.ToString ();
        bitLevelActual = GetLevelBit (level);
    }

    public string GetLevel ()
    {
        return level;
    }

    /// <summary>
    /// Makes every loaded question eligible again for both NewQuestion overloads.
    /// </summary>
    public void Reset()
    {
        removedQuestions.Clear();
    }

    /// <summary>
    /// LoadFromAsset has no yield, so it loads, parses and calls onReady as soon as it is called;
    /// StartCoroutine runs this iterator up to its first yield at once, so loading finishes inside
    /// Awake and the yield only waits one frame.
    /// </summary>
    IEnumerator InitQuestionTest (Action onReady)
    {
        yield return LoadFromAsset (onReady);
    }

    void LoadQuestions ()
    {
        lQuestions.Clear();
        SetCategories ();
        foreach (var kv in progidToQuestion)
        {
            string q_name = kv.Key;
            Dictionary<string,object> q_data = kv.Value;
            Dictionary<string,object> q_info = q_data.GetValue<Dictionary<string, object>>("info");
            if (q_data != null && q_info != null)
            {
                // With bitLevelActual 6, a question of level 4 passes (4 & 6 = 4) and one of level
                // 1 is skipped.
                int questionLevel = q_info.GetValue<string>("level").toInt(0);
                if (!IsQuestionable (questionLevel))
                    continue;
                string q_desc = q_data.GetValue<string> ("description");
                int q_cat = q_info.GetValue<string>("category").toInt(0);
                string responses = q_info.GetValueRaw ("responses") as string;
                // Splits on commas with any surrounding whitespace, so "r1 , r2,r3" gives r1, r2
                // and r3.
                string[] arr_responses_ids = (responses != null ? Regex.Split(responses, @"\s*,\s*") : null);
                string[] arr_responses_desc = null;
                // A question whose info has no responses string is never added.
                if (arr_responses_ids != null)
                {
                    arr_responses_desc = new string[arr_responses_ids.Length];
                    for (int i = 0; i < arr_responses_ids.Length; i++)
                    {
                        string progid = arr_responses_ids[i];
                        var response_data = progidToResponse.GetValueRaw (progid) as Dictionary<string,object>;
                        string response = response_data.GetValueRaw("description") as string;
                        arr_responses_desc[i] = (response != null ? response : string.Empty);
                    }
                    Question _q = new Question ();
                    _q.SetName (q_name);
                    _q.SetTextQuestion (q_desc);
                    _q.SetBitLevel (questionLevel);
                    _q.SetBitCat (q_cat);
                    // The category is kept as the decimal text of its bit, e.g. bit 4 becomes "4",
                    // which the NewQuestion methods parse back and map to a category progid.
                    _q.SetCategory (q_cat.ToString());
                    _q.SetProgAnswers (arr_responses_ids);
                    _q.SetAnswers (arr_responses_desc);
                    _q.SetCorrectAnswer (1);
                    lQuestions.Add (_q);
                }
            }
        }
    }

    /// <summary>
    /// Matches by string equality, so LoadCategory("2") restores only questions whose stored
    /// category text is exactly "2", not every question whose bit includes 2.
    /// </summary>
    public void LoadCategory (string category)
    {
        for (var i = 0; i < lQuestions.Count; ++i)
        {
            if(lQuestions[i].GetCategory () == category)
            {
                removedQuestions.RemoveAll(name => name == lQuestions[i].GetName());
            }
        }
    }

    /// <summary>
    /// A level bit of -1 has every bit set, so then every nonzero question level passes; level 0
    /// never passes.
    /// </summary>
    bool IsQuestionable (int bitLevelQuestion)
    {
        if ((bitLevelQuestion & bitLevelActual) != 0)
            return true;
        return false;
    }
	
	/// <summary>
	/// Reads the top-level "progid" and "bit" keys; if several levels share the progid the last one
	/// wins.
	/// </summary>
	private int GetLevelBit(string levelProgId)
	{
        List<string> categoryLevel = GameInfo.instance.GameObjects.GetProgIdsByType("questionlevel") as List<string>;
        int level = -1;
        for (int i = 0; i < categoryLevel.Count; i++)
        {
            BackendGameObjectInfo obj = GameInfo.instance.GameObjects[categoryLevel[i]];
            string progId = obj["progid"] as string;
            if (progId != null && progId == levelProgId)
            {
                level = int.Parse((string)obj["bit"]);
            }
        }
		
		return level;
	}
	
	/// <summary>
	/// Compares the ProgId property rather than the "progid" key, and returns -1 when no category
	/// matches.
	/// </summary>
	private int GetCatBit(string catProgId)
	{
        List<string> categoryLevel = GameInfo.instance.GameObjects.GetProgIdsByType("questioncategory") as List<string>;
        int cat = -1;
        for (int i = 0; i < categoryLevel.Count; i++)
        {
            BackendGameObjectInfo obj = GameInfo.instance.GameObjects[categoryLevel[i]];
            string progId = obj.ProgId;
            if (progId == catProgId)
            {
                cat = int.Parse((string)obj["bit"]);
            }
        }
		
		return cat;
	}
	
	/// <summary>
	/// Picks from every loaded question, ignoring and not updating removedQuestions; with no
	/// questions, Random.Range(0, 0) returns 0 and the indexer throws.
	/// </summary>
	public Question NewQuestionBot()
	{
		//guardo la pregunta en mi clase pregunta
		Question q = new Question();
		int randomIndex = UnityEngine.Random.Range(0,lQuestions.Count);
		//la cargo con los datos que dese
		q.SetQuestion(lQuestions[randomIndex]);
		q.SetAnswers(q.RandomizeAnswers());
		string cat = GetCatProgId(int.Parse(q.GetCategory()));
		q.SetCategory(cat);
		return q;
	}
    
    public Question NewQuestion()
    {
        //guardo la pregunta en mi clase pregunta
        Question q = new Question();
        // With 10 questions and 10 names removed, the list is cleared and all 10 can be picked
        // again.
        if (lQuestions.Count == removedQuestions.Count)
        {
            removedQuestions.Clear();
        }
        List<Question> randomLQuestions = lQuestions.FindAll(qt => {
            bool match = false;
            if (NotRemoved(qt.GetName()))
            {
                match = true;
            }
            return (match);
        });
        // The integer Random.Range excludes its upper bound, so the index stays within the
        // filtered list.
        int randomIndex = UnityEngine.Random.Range(0, randomLQuestions.Count);
        //la cargo con los datos que desea
        q.SetQuestion(randomLQuestions[randomIndex]);
        q.SetAnswers(q.RandomizeAnswers());
        string cat = GetCatProgId(int.Parse(q.GetCategory()));
        q.SetCategory(cat);

        DeleteQuestion(q.GetName());

        // The last category whose bit overlaps wins: a question bit of 6 with categories [1, 2, 4]
        // gives index 2.
        int icatsearch = 0;
        for(int i=0; i<categories.Length; i++)
        {
            if((q.GetBitCategory() & categories[i]) != 0)
            {
                icatsearch = i;
            }
        }
        iconQuestionCategory.GetComponent<SpriteOrTexture>().Inicializate(categoriesImages[icatsearch]);

		return q;
	}

    public void SetCategoryIcon(int cat)
    {
        iconQuestionCategory.GetComponent<SpriteOrTexture>().Inicializate(categoriesImages[cat]);
    }
   
    /// <summary>
    /// cat is a category bit used for filtering; image is a position in categoriesImages, not a
    /// bit.
    /// </summary>
    public Question NewQuestion(int cat, int image)
    {
		Question q = new Question();
        string catProgId = GetCatProgId(cat);
        iconQuestionCategory.GetComponent<SpriteOrTexture>().Inicializate(categoriesImages[image]);

        List<Question> randomLQuestions = lQuestions.FindAll(qt => {
            bool match = false;

            if ((qt.GetBitCategory() & cat) != 0 && NotRemoved(qt.GetName()))
            {
                match = true;
            }
            return (match);
        });
        // An empty filter result restores the removed questions of that category and filters
        // again.
        if(randomLQuestions.Count == 0)
        {
            //aqui borro las preguntas eliminadas pr esa categoria
            LoadCategory(cat.ToString());
            //y vuelvo a preguntar
            randomLQuestions = lQuestions.FindAll(qt => {
                bool match = false;

                if ((qt.GetBitCategory() & cat) != 0 && NotRemoved(qt.GetName()))
                {
                    match = true;
                }
                return (match);
            });
        }
        
        // Unlike the other two pickers, the answers keep their stored order here; an empty list
        // still throws after Random.Range returns 0.
        q.SetQuestion(randomLQuestions[UnityEngine.Random.Range(0, randomLQuestions.Count)]);
		q.SetCategory(catProgId);
		//se elimina la pregunta de entre el pull de preguntas
		DeleteQuestion(q.GetName());

        return q;
	}

	/// <summary>
	/// Needs an exact bit match, reading the top-level "bit" key; the last match wins and no match
	/// gives an empty string.
	/// </summary>
	private string GetCatProgId(int bitCategorySearch)
	{
		string catProgIdAux="";
        List<string> categories = GameInfo.instance.GameObjects.GetProgIdsByType("questioncategory") as List<string>;
		for(int j=0; j<categories.Count;j++)
		{

            BackendGameObjectInfo obj = GameInfo.instance.GameObjects[categories[j]];
            int cat = int.Parse(obj["bit"].ToString());
            if (cat == bitCategorySearch)
            {
                catProgIdAux = (string)obj["progid"];
            }
        }
		return catProgIdAux;
	}

	/// <summary>
	/// Counts every loaded question, including those already handed out.
	/// </summary>
	public int GetRemainingQuestions()
	{

		return lQuestions.Count;
	}

	public void DeleteQuestion(string progID)
	{
        removedQuestions.Add(progID);
	}

    /// <summary>
    /// The resource name is the language code followed by "QuestionsAndResponses"; element 0 of the
    /// decoded list holds the questions and element 1 the responses, and both are stored before
    /// onEvent runs, because LoadQuestions needs both.
    /// </summary>
    IEnumerator LoadFromAsset (Action onEvent)
    {
        TextAsset txt = Resources.Load(LanguageManager.instance.CurrentLanguage + "QuestionsAndResponses", typeof(TextAsset)) as TextAsset;
        List<object> questionsAndResponses = MiniJSON.JsonDecode(txt.text) as List<object>;

        LoadFromAssetQuestion(questionsAndResponses[0] as List<object>);
        LoadFromAssetResponses(questionsAndResponses[1] as List<object>);
        onEvent();
        return null;
    }

    /// <summary>
    /// Entries that are not objects, or whose progid is not a string, are skipped; a later entry
    /// with the same progid replaces the earlier one.
    /// </summary>
    void LoadFromAssetQuestion(List<object> ques)
    {
        for (var i = 0; i < ques.Count; ++i)
        {
            Dictionary<string,object> actualObject = ques[i] as Dictionary<string,object>;
            string progID = (actualObject != null ? actualObject["progid"] as string : null);
            if (progID != null)
            {
                progidToQuestion[progID] = actualObject;
            }
        }
    }

    /// <summary>
    /// Same rules as the question loader, filling progidToResponse.
    /// </summary>
    void LoadFromAssetResponses(List<object> res)
    {
        for (var i = 0; i < res.Count; ++i)
        {
            Dictionary<string,object> actualObject = res[i] as Dictionary<string,object>;
            string progID = (actualObject != null ? actualObject["progid"] as string : null);
            if (progID != null)
            {
                progidToResponse[progID] = actualObject;
            }
        }
    }

	/// <summary>
	/// Only membership counts, so a name recorded twice is still just removed.
	/// </summary>
	private bool NotRemoved(string progID)
	{
        return !removedQuestions.Contains(progID);
	}

	public Question Decode (string json)
	{
		object nameValue = null;
		string name = "";
		int bitCat = -1;
		nameValue = null;
		// The JSON must decode to an object for this cast to succeed.
		Dictionary<string,System.Object> parsedData = (Dictionary<string,object>)MiniJSON.JsonDecode(json);

		// Read the "name" key from the dictionary
		parsedData.TryGetValue("name", out nameValue);
		if(nameValue != null)
		{
			name = (string)nameValue;
		}


		// The stored question is copied (answers too) before decoding, so the stored one keeps its
		// data order and category when it is asked again.
		Question q = new Question();
		q.SetQuestion(lQuestions.Find(qt => {
			bool match = false;


			if(qt.GetName()==name)
			{

				match = true;
				// The stored question's bit is kept to choose the icon once decoding is done.
				bitCat = qt.GetBitCategory();

			}
			return (match);
		}));
		q.SetAnswers((string[])q.GetAnswers().Clone());

		q.Decode (json);

        //quito el icono y pongo el de la pregunta que ha llegado
        int icatsearch = 0;
        // A category bit that matches no single category falls back to the first icon. If the name
        // matches no loaded question, Find returns null and the copy above it throws.
        for (icatsearch = 0; icatsearch < categories.Length && categories[icatsearch] != bitCat; icatsearch++)
        {
        }
        // This match needs the bit to equal a category bit exactly, whereas NewQuestion takes the
        // last overlapping one: a question with bits 2 and 4 gets icon 0 here.
        SetCategoryIcon(icatsearch < categories.Length ? icatsearch : 0);
        return q;
    }

}
