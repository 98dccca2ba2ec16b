using UnityEngine;

/// <summary>
/// The first instance to wake claims the static slot; any later copy destroys its whole GameObject.
/// Until an instance has woken, <see cref="Instance"/> finds the live object of the type.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour {

    [SerializeField]
	protected bool _persistent;

    #region Private Variables

    protected static T m_instance;

    #endregion

    #region Public Properties

    public static T Instance
    {
        get
        {
            if (m_instance == null)
                m_instance = FindObjectOfType<T>();
            return m_instance;
        }
    }

    #endregion

    #region Private Methods

    protected virtual void Awake()
    {
        if (m_instance == null)
            m_instance = gameObject.GetComponent<T>();
        else if (m_instance != this)
        {
            Destroy(gameObject);
            return;
        }

        // A persistent singleton is moved to the root because DontDestroyOnLoad only works on root
        // objects.
        if (_persistent)
        {
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Clears the slot only when the instance that holds it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (m_instance == this)
            m_instance = default(T);
    }

    #endregion


}
