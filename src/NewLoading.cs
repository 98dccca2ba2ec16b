/*
 * Cycles an Image through a sprite list, advancing one sprite every frameInterval rendered frames
 * and wrapping to the first after the last.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class NewLoading : MonoBehaviour
{
    [SerializeField]
    private Image spriteImage;
    [SerializeField]
    private List<Sprite> spriteList = new List<Sprite>();
    [SerializeField]
    private int frameInterval;

    private int count;
    private int actualSpriteIndex;

    void Update()
    {
        count++;
        // With frameInterval 3 the sprite changes on every third Update; zero or less changes it
        // every frame.
        if (count >= frameInterval)
        {
            if (actualSpriteIndex == (spriteList.Count - 1))
            {
                actualSpriteIndex = 0;
            }
            else
            {
                actualSpriteIndex++;
            }
            spriteImage.sprite = spriteList[actualSpriteIndex];
            count = 0;
        }
    }
}
