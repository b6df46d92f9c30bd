/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using ElicitIce;

namespace Norvivia.Native
{
	public class MediaPickerBridge : MonoBehaviour
	{


	}
}
