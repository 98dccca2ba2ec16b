/*
 * An empty component; attaching it adds no behaviour to an object.
 */
using UnityEngine;


using Debug = UnityEngine.Debug;

namespace ProjectParadise
{
    public class PushNotificationsIOS : MonoBehaviour
    {
    }
}
