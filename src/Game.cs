/*
 * Serializable holder for a game's id, title, description, link and picture bytes, read and
 * written through paired getters and setters.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Game {
	/// <summary>
	/// Leaves every field null until it is set.
	/// </summary>
	public Game(){}
	
	public Game ( string id, string title, string description, string link, byte[] pic ){
		m_id = id;
		m_title = title;
		m_description = description;
		m_link = link;
		m_pic = pic;
	}
	
	public void SetId( string id ){
		this.m_id = id;
	}
	
	public string GetId (){
		return m_id;
	}
	
	public void SetTitle ( string title ){
		this.m_title = title;
	}
	
	public string GetTitle (){
		return this.m_title;
	}
	
	public void SetDescription ( string description ){
		this.m_description = description;
	}
	
	public string GetDescription (){
		return this.m_description;
	}
	
	public void SetLink ( string link ){
		this.m_link = link;
	}
	
	public string GetLink (){
		return this.m_link;
	}
	
	public void SetPicture ( byte[] pic ){
		this.m_pic = pic;
	}
	
	public byte[] GetPicture (){
		return this.m_pic;
	}
	
	/// <summary>
	/// Sets all five fields through the single setters, in the constructor's parameter order.
	/// </summary>
	public void SetGameInfo ( string id, string title, string description, string link, byte[] pic ){
		this.SetId(id);
		this.SetTitle (title);
		this.SetDescription(description);
		this.SetLink(link);
		this.SetPicture (pic);
	}
	
	private string m_id;
	private string m_title;
	private string m_description;
	private string m_link;
	private byte[] m_pic;
}
