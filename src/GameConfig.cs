/*
 * Empty settings holder that ConfigManager creates as its game configuration.
 */
using UnityEngine;

public class GameConfig
{
}
