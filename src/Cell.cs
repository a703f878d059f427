/*
 * Holds the objects one cell may contain, plus an isNew flag.
 */
using UnityEngine;

public class Cell
{
    public GameObject Garbage; // 垃圾
    public GameObject GarbageBubble; // 垃圾泡泡
    public GameObject Coin; // 金幣
    public GameObject CoinBubble; // 金幣泡泡
    public bool isNew;
}
