/*
 * Builds one renderable child object under a parent, placed at the parent's origin, with its own
 * mesh filter and renderer. It starts with a vertex-coloured custom material and no shadows. Each
 * Set...Texture method destroys the current material and puts a Standard-shader material in its
 * place: a transparent fade, an emissive one, or a specular one with parallax. Each of these sets
 * IsBaseTextureSet. AddNormalMap and SetEmissionColor change whatever material is current, so
 * their settings are lost if a Set...Texture call comes after them. Destroy frees the mesh, the
 * components, the material and the object.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SphereSide
{
    public bool IsBaseTextureSet = false;
    public bool IsNormalTextureSet = false;
    public AnimationCurve Cratercurve;
    public float waterColouringStart = 0f;
    public float waterColouringEnd = 0f;
    public float waterReflectivness = 0f;
    public bool increaseLandShine;
    public bool IsVirtualPlanet = false;
    private GameObject plane;
    private MeshFilter meshFilter;
    private MeshRenderer renderer;
    private string _side;
    /// <summary>
    /// Destroy clears this list and then sets it to null.
    /// </summary>
    public System.Collections.Generic.List<Crater> Craters = new System.Collections.Generic.List<Crater>();
    /// <summary>
    /// Only SetShaderTextures assigns this. It keeps the same texture that is used there as the
    /// parallax map, and it stays null otherwise.
    /// </summary>
    public Texture2D HeightmapTex;

    public SphereSide(Transform parent, string side, string name)
    {
        plane = new GameObject(name);
        plane.transform.parent = parent;
        plane.transform.localPosition = Vector3.zero;

        _side = side;
        meshFilter = plane.AddComponent(typeof(MeshFilter)) as MeshFilter;
        renderer = plane.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
        // Shadows stay off until SetFadeTexture turns them on. The other texture setters leave
        // this setting as it is.
        renderer.shadowCastingMode = ShadowCastingMode.Off;

        Shader shader = Shader.Find("Custom/Vertex Colored");
        renderer.material = new Material(shader);
    }

    public void SetFadeTexture(Texture2D AlbedoTex, float glossiness)
    {
        renderer.shadowCastingMode = ShadowCastingMode.On;
        // Reading renderer.material gives the renderer its own material instance, so the old one
        // is destroyed here before it is replaced.
        Object.Destroy(renderer.material);
        renderer.material = new Material(Shader.Find("Standard"));
        renderer.material.mainTexture = AlbedoTex;
        // In the Standard shader, _Mode 2 is Fade. Setting it alone does not reconfigure the
        // shader, so the blend factors, ZWrite, keywords and render queue below are set by hand to
        // match that mode.
        renderer.material.SetFloat("_Mode", 2);
        renderer.material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        renderer.material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        renderer.material.SetInt("_ZWrite", 0);

        renderer.material.EnableKeyword("_ALPHABLEND_ON");
        renderer.material.DisableKeyword("_ALPHATEST_ON");
        renderer.material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        // 2900 comes after the opaque and alpha-test queues and just before the Transparent queue
        // at 3000, so this faded surface draws after solid geometry.
        renderer.material.renderQueue = 2900;
        renderer.material.SetFloat("_Glossiness", glossiness);

        IsBaseTextureSet = true;
    }

    public void SetEmissionTexture(Texture2D AlbedoTex, Texture2D pEmissionTex, Color pEmissionColor)
    {
        Object.Destroy(renderer.material);
        renderer.material = new Material(Shader.Find("Standard"));

        renderer.material.mainTexture = AlbedoTex;
        renderer.material.EnableKeyword("_EMISSION");
        renderer.material.EnableKeyword("_EMISSIONMAP");
        renderer.material.SetTexture("_EmissionMap", pEmissionTex);
        renderer.material.SetColor("_EmissionColor", pEmissionColor);

        renderer.material.SetFloat("_Metallic", 0.25f);
        renderer.material.SetFloat("_Glossiness", 0.25f);

        IsBaseTextureSet = true;
    }

    public void SetShaderTextures(Texture2D AlbedoTex, Texture2D SpecularTex, Texture2D pHeightmapTex)
    {
        Object.Destroy(renderer.material);
        renderer.material = new Material(Shader.Find("Standard (Specular setup)"));

        renderer.material.mainTexture = AlbedoTex;

        // Without a specular map, smoothness falls back to a fixed 0.25.
        if (SpecularTex != null)
        {
            renderer.material.EnableKeyword("_SPECGLOSSMAP");
            renderer.material.SetTexture("_SpecGlossMap", SpecularTex);
        }
        else
        {
            renderer.material.SetFloat("_Glossiness", 0.25f);
        }

        renderer.material.EnableKeyword("_PARALLAXMAP");
        renderer.material.SetTexture("_ParallaxMap", pHeightmapTex);

        HeightmapTex = pHeightmapTex;

        IsBaseTextureSet = true;
    }

    public Texture2D GetMainTexture()
    {
        // An explicit cast, so it returns null when there is no main texture and throws if the
        // texture is not a Texture2D.
        return (Texture2D)renderer.material.mainTexture;
    }

    public void AddNormalMap(Texture2D NormalTex)
    {
        renderer.material.EnableKeyword("_NORMALMAP");
        renderer.material.SetTexture("_BumpMap", NormalTex);
        IsNormalTextureSet = true;
    }

    public Mesh RenderMesh
    {
        get
        {
            // The mesh is assigned by reference, not copied. Destroy also destroys it, so it must
            // not be shared with anything that outlives this side.
            return meshFilter.sharedMesh;
        }
        set
        {
            meshFilter.sharedMesh = value;
        }
    }

    public string Name
    {
        get
        {
            return plane.name;
        }
    }

    public string Side
    {
        get
        {
            return _side;
        }
    }

    public void Destroy()
    {
        // Craters is null after this call, so a second call throws at Craters.Clear().
        Craters.Clear();
        Craters = null;
        Cratercurve = null;
        Object.Destroy(meshFilter.sharedMesh);
        Object.Destroy(meshFilter);
        Object.Destroy(renderer.material);
        Object.Destroy(renderer);
        Object.Destroy(plane);
    }

    public void SetEmissionColor(Color emission)
    {
        // Only sets the colour. The _EMISSION keyword is enabled only by SetEmissionTexture.
        renderer.material.SetColor("_EmissionColor", emission);
    }
}
