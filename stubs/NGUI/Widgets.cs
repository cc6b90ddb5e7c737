// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UISlicedSprite, UITiledSprite, UITexture),
// UIPanel, UIAtlas and UIFont: they keep the values the scripts set; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public float alpha { get { return color.a; } set { color.a = value; } }
	public virtual void MakePixelPerfect() { }
}

public class UILabel : UIWidget
{
	public string text = "";
	public UIFont font;
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UISlicedSprite : UISprite { }

public class UITiledSprite : UISlicedSprite { }

public class UITexture : UIWidget
{
	Material mat;
	public Material material { get { return mat ?? (mat = new Material((Shader)null)); } set { mat = value; } }
}

public class UIPanel : MonoBehaviour
{
	public bool widgetsAreStatic;
	public float alpha = 1f;
}

public class UIAtlas : MonoBehaviour
{
	public UIAtlas replacement;
}

public class UIFont : MonoBehaviour
{
	public UIFont replacement;
}
