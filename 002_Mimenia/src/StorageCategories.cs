/*
 * Serializable data for storage categories. A category lists the entity and item categories it
 * covers, and each subcategory lists entity ids and item ids.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class StorageSubCategory
{
    public string name;
    public Sprite icon;
    [Id(typeof(EntityDatabase))] public int[] entetys;
    [Id(typeof(ItemDatabase))] public int[] items;
}

[Serializable]
public class StorageCategories
{
	public string name;
	public Sprite icon;
	public EntityCategory[] EntityCategory;
	public ItemCategory[] ItemCategory; 

    [HideInInspector]
    public StorageSubCategory[] SubCategories;
}
