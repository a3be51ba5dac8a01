/*
 * Declares a three-value news load state and a listener for retrieved items, per-item images and
 * failures.
 */
using System.Collections.Generic;
using UnityEngine;

public enum NewsState
{
    Waiting,
    Retreived,
    Failed,
}

public interface LatestNewsListener
{
    void OnNewsRetrieved(List<NewsItem> newsItems);
    void OnNewsLoadedImage(int newsItemIndex, Texture2D image);
    void OnNewsFailed(string errorCode);
}
