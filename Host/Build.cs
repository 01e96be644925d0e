// Small helpers for building scene and prefab objects in code, as the Unity editor would hold them: named objects
// under a parent at a local position, NGUI labels and buttons wired to a handler by method name, 2D Toolkit sprites
// and text (art is blank: a sprite is an empty placeholder), colliders for touches.
using UnityEngine;

namespace Host
{
    public static class Build
    {
        /// A new object under parent (a root when null) at a local position.
        public static GameObject Obj(string name, GameObject parent = null, float x = 0f, float y = 0f, float z = 0f)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.parent = parent.transform;
            }
            go.transform.localPosition = new Vector3(x, y, z);
            return go;
        }

        /// An object that starts inactive (SetActive(false) before its scripts wake).
        public static GameObject Inactive(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        /// The prefab registered under path (see Prefabs): an asset never in a scene, for the inspector fields.
        public static GameObject Prefab(string path)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                Debug.LogError("Host: no prefab registered as " + path);
            }
            return prefab;
        }

        public static UILabel Label(GameObject parent, string name, string text = "")
        {
            UILabel label = Obj(name, parent).AddComponent<UILabel>();
            label.text = text;
            return label;
        }

        public static UISprite UISprite(GameObject parent, string name)
        {
            return Obj(name, parent).AddComponent<UISprite>();
        }

        /// An NGUI button (with its collider) whose click runs target.method.
        public static UIButton Button(GameObject parent, string name, MonoBehaviour target, string method, float x = 0f, float y = 0f)
        {
            GameObject go = Obj(name, parent, x, y);
            go.AddComponent<BoxCollider>().size = new Vector3(100f, 50f, 1f);
            UIButton button = go.AddComponent<UIButton>();
            if (target != null)
            {
                button.onClick.Add(new EventDelegate(target, method));
            }
            return button;
        }

        /// A 2D Toolkit UI item with a collider of the given size.
        public static tk2dUIItem Item(GameObject parent, string name, float x = 0f, float y = 0f, float width = 1f, float height = 1f)
        {
            GameObject go = Obj(name, parent, x, y);
            go.AddComponent<BoxCollider>().size = new Vector3(width, height, 0.2f);
            return go.AddComponent<tk2dUIItem>();
        }

        /// A blank 2D Toolkit sprite (with the renderer and mesh filter a sprite object carries).
        public static tk2dSprite Sprite(GameObject parent, string name, float x = 0f, float y = 0f, float z = 0f)
        {
            GameObject go = Obj(name, parent, x, y, z);
            return AddSprite(go);
        }

        public static tk2dSprite AddSprite(GameObject go)
        {
            AddQuad(go);
            return go.AddComponent<tk2dSprite>();
        }

        /// The mesh filter and renderer of a drawn object, with a blank one-unit quad as its mesh (what 2D Toolkit
        /// would build for a sprite; the renderer's bounds come from it).
        public static MeshRenderer AddQuad(GameObject go, float width = 1f, float height = 1f)
        {
            go.AddComponent<MeshFilter>().sharedMesh = Quad(width, height);
            return go.AddComponent<MeshRenderer>();
        }

        public static Mesh Quad(float width, float height)
        {
            float x = width * 0.5f, y = height * 0.5f;
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-x, -y, 0f), new Vector3(-x, y, 0f), new Vector3(x, y, 0f), new Vector3(x, -y, 0f) };
            mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateBounds();
            return mesh;
        }

        public static tk2dTextMesh Text(GameObject parent, string name, string text = "", float x = 0f, float y = 0f, float z = 0f)
        {
            GameObject go = Obj(name, parent, x, y, z);
            AddQuad(go);
            tk2dTextMesh mesh = go.AddComponent<tk2dTextMesh>();
            mesh.text = text;
            return mesh;
        }

        public static BoxCollider Box(GameObject go, float width, float height, float depth = 0.2f)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(width, height, depth);
            return box;
        }

        public static SphereCollider Sphere(GameObject go, float radius)
        {
            SphereCollider sphere = go.AddComponent<SphereCollider>();
            sphere.radius = radius;
            return sphere;
        }

        /// A particle-effect placeholder: an object with a ParticleSystem at its root.
        public static GameObject Effect(string name)
        {
            GameObject go = Obj(name);
            go.AddComponent<ParticleSystem>();
            return go;
        }
    }
}
