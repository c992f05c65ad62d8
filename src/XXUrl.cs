/// <summary>
/// XXUtil.DecodeUrl 的结果
/// </summary>
public class XXUrl
{
    public string originUrl;
    public string pkgPath;
    public string pkgName;
    public string abName;
}
