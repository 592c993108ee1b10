// Stand-in for the Facebook SDK for Unity: the callback types of FB's calls.
public delegate void FacebookDelegate(FBResult result);

public delegate void InitDelegate();

public delegate void HideUnityDelegate(bool isUnityShown);
