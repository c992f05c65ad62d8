using System;
using BaseFramework;
using DG.Tweening.Core.Easing;
using FairyGUI;
using UnityEngine;

public class XXGLoader : GLoader
{
    private int defaultSelectIndex = 5;

    Action<string> doneCallBack;

    //切换
    protected override void LoadExternal()
    {
        string xx_prefix = "xx://";
        if (url.StartsWith(xx_prefix))
        {
            string xx_url = url;
            //假如url是xx://Icon/dress/800102/b_default800102
            string withoutPrefix = url.Replace(xx_prefix, "");
            //最后剩下Icon/dress/800102
            string resType = withoutPrefix.Substring(0, withoutPrefix.LastIndexOf("/"));
            //最后剩下b_default800102
            string resName = withoutPrefix.Replace(resType + "/", "");


            //得到真正的路劲,是Fgui能解析的
            XXAssetMgr.XASMGR_Instance.XAB_LoadResource(resType, (txt, _done) =>
            {
                if (isDisposed)
                {
                    return;
                }


                if (url.Replace(xx_prefix, "") == withoutPrefix)
                {
                    //当前加载的资源是需要的资源
                    string[] segments = withoutPrefix.Split('/');
                    //倒数第二项
                    string shortPkgName = segments[segments.Length - 2];
                    url = "ui://" + shortPkgName + "/" + resName;

                    // defaultSelectIndex picks the page of controller c1, or of fxC when c1 is
                    // absent; -1 leaves both untouched.
                    if (component != null && defaultSelectIndex != -1)
                    {
                        if (component.GetController("c1") != null)
                        {
                            component.GetController("c1").selectedIndex = defaultSelectIndex;
                        }
                        else if (component.GetController("fxC") != null)
                        {
                            component.GetController("fxC").selectedIndex = defaultSelectIndex;
                        }
                    }

                    if (component != null && doneCallBack != null)
                    {
                        //component作为非空判断，是因为切界面时ClearContent()会置空，防止lua内报空
                        doneCallBack(xx_url);
                        doneCallBack = null;
                    }
                    
                    if (component == null)
                    {
                        Debug.Log(" LoadExternal ERROR: " + url);
                    }
                }
            }, true, 0);
        }
        else
        {
           
            //加载资源
            string tmpUrl = url;
            string loadUrl = url;
        
           
            // In Remote mode, a role or pet icon whose bundle name (derived by DecodeUrl) is
            // absent from serverMd5Dic is swapped for a fixed fallback icon path; the loader's url
            // itself is not changed.
            if (tmpUrl.StartsWith("Icon/role/")||tmpUrl.StartsWith("Icon/pet"))
            {
                XXUrl xxUrl=XXUtil.DecodeUrl(url);
                if (!XXConst.serverMd5Dic.ContainsKey(xxUrl.abName)&&!XXConst.isLocal)
                {
                    tmpUrl = "Icon/pet/900101";
                    //错误
                    Debug.Log(" XXABMgr.LoadTexture ERROR: " + url);
                }
            }
        
            // In local 石器 mode "_SQ" goes before the first slash, so "Icon/pet/12" is requested as
            // "Icon_SQ/pet/12".
            if (XXConst.isLocal && XXConst.gameType == (int) XXMain.GameType.石器)
            {
                if (tmpUrl.IndexOf("/")!=-1)
                {
                    tmpUrl = tmpUrl.Insert(tmpUrl.IndexOf("/"), "_SQ");
                }
            }
        
        
            XXABMgr.XAB_LoadTexture(tmpUrl, (path, texture) =>
            {
                // loadUrl holds the url at request time; a mismatch means the loader has moved on,
                // and the texture is ignored.
                if (loadUrl == url)
                {
                    //当前加载的资源是需要的资源
                    if (texture != null)
                    {
                        // The bundle path is marked in use before the texture is handed over;
                        // FreeExternal later passes the texture's xxpath to ReleaseAB.
                        XXABMgr.XAB_UseAB(path);
                        try
                        {
                            onExternalLoadSuccess(new NTexture(texture,path));
                    
                        }
                        catch (Exception)
                        {
                            Debug.Log(" XXABMgr.LoadTexture ERROR: " + url);
                            onExternalLoadFailed();
                        }
                        if (doneCallBack != null)
                        {
                            // Receives tmpUrl, which may be the fallback or _SQ path rather than
                            // url.
                            doneCallBack(tmpUrl);
                            doneCallBack = null;
                        }
                    }
                    else
                    {
                        Debug.Log(" XXABMgr.LoadTexture ERROR: " + url);
                        onExternalLoadFailed();
                    }
                }
            });
        }
    }

    public void SetUrl(string _url, Action<string> _doneCallBack = null)
    {
        doneCallBack = _doneCallBack;
        url = _url;
    }


    public void SetRoleUrl(string _url, int _idx = 5)
    {
        defaultSelectIndex = _idx;
        url = _url;
    }

    /// <summary>
    /// Unlike SetUrl, this stores the callback after url is assigned, so the callback is not in
    /// place while the url setter runs.
    /// </summary>
    public void SetRoleUrl(string _url, int _idx = 5, Action<string> _doneCallBack = null)
    {
        defaultSelectIndex = _idx;
        url = _url;
        doneCallBack = _doneCallBack;
    }

    //这里只是设置_url这个值
    public override string url
    {
        get { return _url; }
        set
        {
            if (_url == value)
            {
                return;
            }

            if (value != null && value.StartsWith("xx://"))
            {
                string withoutPrefix = value.Replace("xx://", "");
                string[] segments = withoutPrefix.Split('/');

                string resType = withoutPrefix.Substring(0, withoutPrefix.LastIndexOf("/"));
                string resName = withoutPrefix.Replace(resType + "/", "");

                string shortPkgName = segments[segments.Length - 2];
                string fguiUrl = "ui://" + shortPkgName + "/" + resName;

                if (_url == fguiUrl)
                {
                    if (doneCallBack != null)
                    {
                        doneCallBack(fguiUrl);
                        doneCallBack = null;
                    }

                    return;
                }
            }


            XXAssetMgr.XASMGR_Instance.XAB_Set_Url(_url, value);

            ClearContent();
            _url = value;
            LoadContent();
            UpdateGear(7);
        }
    }

    protected override void FreeExternal(NTexture texture)
    {
        XXABMgr.ReleaseAB(texture.xxpath);
    }
}
