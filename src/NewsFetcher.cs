/*
 * Fetches a news list from a server and reports it to a listener. Get takes the singleton,
 * creating its GameObject when needed, and starts a coroutine. The coroutine posts the product
 * code and sku, polls until the request finishes or the timeout passes, then parses the JSON array
 * into NewsItem objects without textures. Errors, timeouts and non-array responses go to
 * OnNewsFailed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class NewsItem
{
	public string iD;			// identified
	public string title;
	public string description;
	public string clickURL;
	public string imageURL;

	public Texture2D texture;	// could be NULL for async loading

	public NewsItem(string Id, string Title, string Desc, string ClickURL, string ImageURL, Texture2D tex)
	{
		iD = Id;
		title = Title;
		description = Desc;
		clickURL = ClickURL;
		texture = tex;
		imageURL = ImageURL;
	}
}

public class NewsFetcher : MonoBehaviour
{
	static NewsFetcher g_Instance;

	public static NewsFetcher Instance()
	{
		// Unity's bool test is also false for a destroyed component, so a destroyed instance gets
		// replaced.
		if (!g_Instance)
		{
			g_Instance = new GameObject{name = "News Fetcher"}.AddComponent<NewsFetcher>();
		}
		return g_Instance;
	}
	
	public static void Get(string remoteURL, string productCode, string sku, float timeout, LatestNewsListener listener)
	{
		NewsFetcher inst = Instance();
		if (inst)
		{
			inst.StartCoroutine(inst.GetLatestNews_Internal(remoteURL, productCode, sku, timeout, listener));
		}
	}

	/////////////////////////////////////////////
	// INTERNAL HERE
	/////////////////////////////////////////////		
	IEnumerator GetLatestNews_Internal(string remoteURL, string productCode, string sku, float timeout, LatestNewsListener listener)
	{
		WWWForm form = new WWWForm();
		form.AddField("product", productCode);
		form.AddField("sku", sku);
		WWW www = new WWW(remoteURL, form);
		
		float elapsedTime = 0.0f;
		while (!www.isDone)
		{
			// Counts scaled frame time, so a timeout of 5 at 60 fps gives up after about 300
			// frames.
			elapsedTime += Time.deltaTime;
			if (elapsedTime >= timeout)
				break;
			yield return null;
		}
		
		// Covers both a timeout, where the request is still pending, and a reported error.
		if (!www.isDone || !string.IsNullOrEmpty(www.error))
		{
			if (listener != null) listener.OnNewsFailed(www.error);
			yield break;
		}
		
		string response = www.text;
		if (response != null)
		{
			object json = MiniJSON.Json.Deserialize(response);
			IList itemList = json as IList;
			if (itemList == null)
			{
				if (listener != null) listener.OnNewsFailed("unexpected response");
				yield break;
			}
			List<NewsItem> allNewsItems = new List<NewsItem>(itemList.Count);
			
			int itemIndex = 0;
			// Each element is cast to IDictionary and each field to string, so a non-object
			// element or a non-string value throws.
			foreach (IDictionary item in itemList)
			{
				// Keys id, headline, text, linkurl and imageurl fill the matching fields; texture
				// stays null.
				allNewsItems.Add(new NewsItem((string)item["id"], (string)item["headline"], (string)item["text"], (string)item["linkurl"], (string)item["imageurl"], null));
				
				itemIndex ++;
			}
			
			if (listener != null) 
				listener.OnNewsRetrieved(allNewsItems);
		}
		else
		{
			listener.OnNewsFailed("unknow error");
		}
	}
	
	// load it async
	IEnumerator FetchImage(int itemIndex, string imageURL, LatestNewsListener listener)
	{
		// Waits for the download and passes its texture with the given index only when no error
		// was reported.
		WWW www = new WWW(imageURL);
		yield return www;
		
		if (www.error == null && listener != null)
			listener.OnNewsLoadedImage(itemIndex, www.texture);
	}
}
