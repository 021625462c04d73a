/*
 * Builds DropPlace, CardMovement and DropdownSample on bare GameObjects after Engine.Reset, then
 * drives them with Pointer drags or direct calls and checks a field, the logged errors or the
 * written text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>DropPlace and DropdownSample: no scene of the game holds them, so each is built here.</summary>
public class ComponentTests
{
    [Fact]
    public void DroppedCardTakesTheDropPlaceAsDefaultParent()
    {
        Engine.Reset();
        var place = new GameObject("Place").AddComponent<DropPlace>();
        var card = new GameObject("Card");
        // A LineRenderer and a CanvasGroup are added before CardMovement.
        card.AddComponent<LineRenderer>();
        card.AddComponent<CanvasGroup>();
        var movement = card.AddComponent<CardMovement>();

        Pointer.Drag(card, place.gameObject, new Vector2(10, 10));

        // The drop must make the place the card's defaultParent.
        Assert.Same(place.transform, movement.defaultParent);
    }

    [Fact]
    public void ObjectWithoutCardMovementIsIgnored()
    {
        Engine.Reset();
        var place = new GameObject("Place").AddComponent<DropPlace>();
        var other = new GameObject("Other").AddComponent<CardMovementless>();

        Pointer.Drag(other.gameObject, place.gameObject, new Vector2(10, 10));

        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Implements only IBeginDragHandler, so the object can be dragged without any CardMovement;
    /// dropping it must log no errors.
    /// </summary>
    class CardMovementless : MonoBehaviour, IBeginDragHandler
    {
        public void OnBeginDrag(PointerEventData eventData) { }
    }

    [Theory]
    [InlineData(2, 1, "Selected values:\n2 - 1")]
    [InlineData(0, -1, "Error: Please make a selection")]
    public void ButtonWritesBothValuesOrTheError(int withoutPlaceholder, int withPlaceholder, string expected)
    {
        Engine.Reset();
        var go = new GameObject("Dropdowns");
        var text = go.AddComponent<TextMeshProUGUI>();
        var first = new GameObject("A").AddComponent<TMP_Dropdown>();
        var second = new GameObject("B").AddComponent<TMP_Dropdown>();
        var sample = go.AddComponent<DropdownSample>();
        // SetField fills the sample's private fields by name, and the dropdown values are set
        // directly.
        Setup.SetField(sample, "text", text);
        Setup.SetField(sample, "dropdownWithoutPlaceholder", first);
        Setup.SetField(sample, "dropdownWithPlaceholder", second);
        first.value = withoutPlaceholder;
        second.value = withPlaceholder;

        sample.OnButtonClick();

        Assert.Equal(expected, text.text);
    }
}
