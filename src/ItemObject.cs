/*
 * Draggable object that stores an Item and, on each SetItem, shows it by loading the item's Sprite
 * path as the child Sprite2D's texture.
 */
using Godot;

public partial class ItemObject : DraggableObject
{
    private Item _item;

    public override Item GetItem()
    {
        return _item;
    }

    public override void SetItem(Item item)
    {
        _item = item;
        // Update sprite or other visual components if needed
        UpdateSprite();
    }

    public void UpdateSprite()
    {
        if (_item != null)
        {
            var texture = GD.Load<Texture2D>(_item.Sprite);
            GetNode<Sprite2D>("Sprite2D").Texture = texture;
        }
    }
}
