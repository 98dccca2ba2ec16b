/*
 * Avatar that makes itself the chosen avatar as soon as it starts.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class Profile00 : Avatar
    {
        protected override void Start()
        {
            base.Start();
            ChoseAvatar();
        }
    }
}
