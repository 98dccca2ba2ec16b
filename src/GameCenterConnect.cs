/*
 * Empty singleton MonoBehaviour that adds no members to its base class.
 */
using UnityEngine;

public class GameCenterConnect : SingletonMonoBehaviour<GameCenterConnect> {

}
