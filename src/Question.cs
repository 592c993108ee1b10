/*
 * Holds one trivia question with four answers and converts it to and from JSON so that each player
 * in a match sees the same shuffled answer order. Encode draws a random permutation of the indexes
 * 0 to 3, stores in correctPos the 1-based slot where index 0 lands, and sends that permutation
 * with the name, category and level. Decode applies a received permutation to the local answers
 * array in place and takes the correct slot from valid_response. Both shuffle methods treat the
 * answer at index 0 as the right one.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;


public class Question {
	private string category;
	private string name;
	private string textQuestion;
	/// <summary>
	/// correctPos is a 1-based slot from 1 to 4, set by the shuffle methods or by Decode.
	/// </summary>
	private int correctAnswer,correctPos;
	private string level;

	private int bitLevel; //Numero que indica el bit correspondiente al nivel de la pregunta
	private int bitCategory; //Numero que indica el bit correspondiente a la categoria de la pregunta

	/// <summary>
	/// Both arrays hold four entries, and the shuffle and decode code index them 0 to 3.
	/// </summary>
	private string[] answers = new string[4];
  private string[] answersProgID = new string[4];

	
	public Question(){	
	}

  /// <summary>
  /// Copies the same fields as SetQuestion; answersProgID and correctPos keep this instance's
  /// values.
  /// </summary>
  public void Copy(Question a)
  {
		category = a.category;
		name = a.name;
		textQuestion = a.textQuestion;
		// Array assignment shares one array between both questions, so in-place writes such as
		// Decode's are seen by both.
		answers = a.answers;
		correctAnswer = a.correctAnswer;
		level = a.level;
		bitLevel=a.bitLevel;
		bitCategory=a.bitCategory;
	}
	
  public void SetQuestion(Question a) 
  {
		category = a.category;
		name = a.name;
		textQuestion = a.textQuestion;
		answers = a.answers;
		correctAnswer = a.correctAnswer;
		level = a.level;
		bitLevel=a.bitLevel;
		bitCategory=a.bitCategory;
	}
				
	public string GetCategory(){
		return category;
	}

  public string GetNameCategory(string prog = null)
  {
    // With no argument, the question's own category progid is looked up.
    prog = prog == null ? GetCategory() : prog;

    // Linear search over every questioncategory object, returning the name of the first one whose
    // progid matches.
    List<string> categorias = GameInfo.instance.GameObjects.GetProgIdsByType("questioncategory") as List<string>;

    for (int i = 0; i < categorias.Count; i++)
    {
      BackendGameObjectInfo goInfo = GameInfo.instance.GameObjects[categorias[i]];
      string catName = (string)goInfo["name"];
      string catProgID = (string)goInfo["progid"];
      if (catProgID == prog)
        return catName;
    }

    // Returned when no category has that progid.
    return string.Empty;
  }
	
	public void SetCategory(string a){
		category = a;
	}


	public string GetName(){
		return name;
	}
	
	public void SetName(string a){
		name = a;
	}
	

	public string[] GetAnswers(){
		return answers;
	}
	
	public void SetAnswers(string[] a){
		answers = a;
	}

  public string[] GetProgAnswers()
  {
    return answersProgID;
  }

  public void SetProgAnswers(string[] a)
  {
    answersProgID = a;
  }
	
	public int GetCorrectAnswer(){
		return correctAnswer;
	}

	public void SetCorrectPos(int pos){

		correctPos = pos;
	}

	public int GetCorrectPos(){
		return correctPos;
	}
	
	public void SetCorrectAnswer(int a){
		correctAnswer = a;
	}
	

	public string GetTextQuestion(){
		return textQuestion;
		
	}
	
	public void SetTextQuestion(string a){
		textQuestion = a;
	}
	
	public string GetLevel(){
		return level;
	}
	
	public void SetLevel(string l){
		level = l;
	}		


	public void SetBitLevel(int bL){
		bitLevel = bL;
	}

	public int GetBitLevel(){
		return bitLevel;
	}	

	public void SetBitCat(int bC){
		bitCategory = bC;
	}

	public int GetBitCategory(){
		return bitCategory;
	}	

	
	public string Encode(){
		string[] answers = RandomizeAnswersProgID();
		// Joined with pipes, for example 2|0|3|1.
		string strAnswers = answers [0]+"|"+ answers [1]+"|"+ answers [2]+"|"+  answers [3];

		Dictionary<string,string> mySerialization = new Dictionary<string,string> ();
		mySerialization.Add ("name", GetName ());
		mySerialization.Add ("answers",strAnswers );
		// Must follow the shuffle above, which sets correctPos as it places index 0.
		mySerialization.Add ("valid_response", GetCorrectPos ().ToString ());
		mySerialization.Add ("category", GetCategory ());
		mySerialization.Add ("level", GetLevel ());
		return MiniJSON.JsonEncode (mySerialization);
	}

	public void Decode(string json){
		Dictionary<string,object> parse = (Dictionary<string,object>)MiniJSON.JsonDecode (json);
		
		object value = null;
		value = null;
		// valid_response sets both the correct answer and the correct slot.
		parse.TryGetValue ( "valid_response", out value );
		if ( value != null ) {
			correctAnswer = int.Parse((string) value);
			correctPos = correctAnswer;
		}
	
		value = null;
		parse.TryGetValue ( "answers", out value );
		if ( value != null ) {
			string[] pro = ((string) value).Split ( '|' );
			// The snapshot is needed because answers is rewritten in place, and later slots must
			// read the old values.
			string[] orignal = new string[4];
      for (int i=0; i<orignal.Length;i++)
      {
      orignal[i] = answers[i];
      }
			for ( int i = 0; i < pro.Length && i < answers.Length; i++ ) {
				int index;
				// Worked example: answers A, B, C, D with 2|0|3|1 become C, A, D, B, and A now
				// sits in slot 2. Entries that do not parse or fall outside 0 to 3 leave that slot
				// unchanged.
				if ( int.TryParse ( pro[i], out index ) && index >= 0 && index < orignal.Length ) {
					answers[i] = orignal [ index ];
				}
			}	
		}
		
		value = null;
		parse.TryGetValue ( "category", out value );
		if ( value != null ) {
			category = (string) value;
		}
		
		value = null;
		parse.TryGetValue ( "level", out value );
		if ( value != null ) {
			level = (string) value;
		}
	}

  public string[] RandomizeAnswersProgID()
  {
    string[] progs = new string[4];
    
    // Each later slot draws again until its index differs from those already taken, so the four
    // entries form a permutation.
    int randomAnswer1 = UnityEngine.Random.Range(0, 4);
    bool nextPosition = false;
    progs[0] = randomAnswer1.ToString();
    if (randomAnswer1 == 0)
    {
      SetCorrectPos(1);
    }

    int randomAnswer2 = UnityEngine.Random.Range(0, 4);
    while (nextPosition == false)
    {
      if (randomAnswer1 != randomAnswer2)
      {
        progs[1] = randomAnswer2.ToString();
        if (randomAnswer2 == 0)
        {
          SetCorrectPos(2);
        }
        nextPosition = true;
      }
      else
      {
        randomAnswer2 = UnityEngine.Random.Range(0, 4);
      }
    }

    nextPosition = false;
    int randomAnswer3 = UnityEngine.Random.Range(0, 4);
    while (nextPosition == false)
    {
      if (randomAnswer1 != randomAnswer3 && randomAnswer2 != randomAnswer3)
      {
        nextPosition = true;
        progs[2] = randomAnswer3.ToString();
        if (randomAnswer3 == 0)
        {
          SetCorrectPos(3);
        }
      }
      else
      {
        randomAnswer3 = UnityEngine.Random.Range(0, 4);
      }
    }

    nextPosition = false;
    int randomAnswer4 = UnityEngine.Random.Range(0, 4);
    while (nextPosition == false)
    {
      if (randomAnswer1 != randomAnswer4 && randomAnswer2 != randomAnswer4 && randomAnswer3 != randomAnswer4)
      {
        progs[3] = randomAnswer4.ToString();
        nextPosition = true;
        if (randomAnswer4 == 0)
        {
          SetCorrectPos(4);
        }
      }
      else
      {
        randomAnswer4 = UnityEngine.Random.Range(0, 4);
      }
    }

    return (progs);
  }	
	/// <summary>
	/// Same draw as RandomizeAnswersProgID, but it returns the answer texts in shuffled order and
	/// leaves the answers array itself unchanged.
	/// </summary>
	public string[] RandomizeAnswers(){
		string[] tempAnswers = new string[4];
		int randomAnswer1 = UnityEngine.Random.Range (0, 4);
		bool nextPosition = false;
		tempAnswers [0] = answers [randomAnswer1];
		if (randomAnswer1 == 0) {
			SetCorrectPos (1);
		}

		int randomAnswer2 = UnityEngine.Random.Range (0, 4);
		while (nextPosition == false) {
			if (randomAnswer1 != randomAnswer2) {
				tempAnswers [1] = answers [randomAnswer2];
				if (randomAnswer2 == 0) {
					SetCorrectPos (2);
				}
				nextPosition = true;
			} else {
				randomAnswer2 = UnityEngine.Random.Range (0, 4);
			}
		}
		
		nextPosition = false;
		int randomAnswer3 = UnityEngine.Random.Range (0, 4);
		while (nextPosition == false) {
			if (randomAnswer1 != randomAnswer3 && randomAnswer2 != randomAnswer3) {
				nextPosition = true;
				tempAnswers [2] = answers [randomAnswer3];
				if (randomAnswer3 == 0) {
					SetCorrectPos (3);
				}
			} else {
				randomAnswer3 = UnityEngine.Random.Range (0, 4);
			}
		}
		
		nextPosition = false;
		int randomAnswer4 = UnityEngine.Random.Range (0, 4);
		while (nextPosition == false) {
			if (randomAnswer1 != randomAnswer4 && randomAnswer2 != randomAnswer4 && randomAnswer3 != randomAnswer4) {
				tempAnswers [3] = answers [randomAnswer4];
				nextPosition = true;
				if (randomAnswer4 == 0) {
					SetCorrectPos (4);
				}
			} else {
				randomAnswer4 = UnityEngine.Random.Range (0, 4);
			}
		}
		return (tempAnswers);
	}		
	
}
