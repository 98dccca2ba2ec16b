using UnityEngine;

/// <summary>
/// The first instance to wake claims the static slot; any later copy destroys its whole GameObject.
/// </summary>
public class Singleton<T> : MonoBehaviour {

    [SerializeField]
	protected bool _persistent;

    #region Private Variables

    protected static T m_instance;

    #endregion

    #region Public Properties

    public static T Instance { get { return m_instance; } }

    #endregion

    #region Private Methods

    protected virtual void Awake()
    {
        if (m_instance == null)
            m_instance = gameObject.GetComponent<T>();
        else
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
    /// Clears the slot even when a rejected duplicate is destroyed, which also removes the
    /// reference to the live instance.
    /// </summary>
    void OnDestroy()
    {
        m_instance = default(T);
    }

    #endregion


}
