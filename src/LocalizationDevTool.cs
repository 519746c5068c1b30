/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LocalizationDevTool: MonoBehaviour
{
}
