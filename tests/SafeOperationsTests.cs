/*
 * Checks that SafeOperations creates, clones and destroys engine objects as expected: children and
 * clones keep their local placement under a parent, clones get their own components, and destroyed
 * objects compare equal to null after a step.
 */
using MagneticScrollView;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SafeOperationsTests
{
    public SafeOperationsTests()
    {
        // xUnit builds a new instance for each test, so resetting here gives every test fresh
        // engine state.
        EngineHost.Reset();
    }

    [Fact]
    public void NewObjectsAndClonesKeepTheirLocalPlacementUnderAParent()
    {
        GameObject parent = SafeOperations.NewGameObject("Parent");
        parent.transform.position = new Vector3(10, 0, 0);

        GameObject child = SafeOperations.NewGameObject("Child", parent.transform, typeof(Image));
        Assert.NotNull(child.GetComponent<Image>());
        Assert.Same(parent.transform, child.transform.parent);
        Assert.Equal(new Vector3(0, 0, 0), child.transform.localPosition);
        // The parent sits at x 10 and the child's local position is zero, so its world position is
        // (10, 0, 0).
        Assert.Equal(new Vector3(10, 0, 0), child.transform.position);

        GameObject plain = SafeOperations.NewGameObject("Plain", parent.transform);
        Assert.Same(parent.transform, plain.transform.parent);

        GameObject template = SafeOperations.NewGameObject("Template", typeof(Image));
        template.transform.localPosition = new Vector3(1, 2, 0);
        GameObject clone = SafeOperations.Instantiate(template, parent.transform);
        Assert.Same(parent.transform, clone.transform.parent);
        Assert.Equal(new Vector3(1, 2, 0), clone.transform.localPosition);
        // The local position (1, 2, 0) is kept, and adding the parent's offset of 10 gives the
        // world position (11, 2, 0).
        Assert.Equal(new Vector3(11, 2, 0), clone.transform.position);
        Assert.NotNull(clone.GetComponent<Image>());
        Assert.NotSame(template.GetComponent<Image>(), clone.GetComponent<Image>());
    }

    [Fact]
    public void AddedComponentsBelongToTheObjectAndDestroyedObjectsReadAsNull()
    {
        GameObject go = SafeOperations.NewGameObject("Holder", new System.Type[0]);
        Button button = go.SafeAddComponent<Button>();
        Assert.Same(go, button.gameObject);
        Assert.Same(button, go.GetComponent<Button>());

        SafeOperations.Destroy(go);
        // The null checks below run only after this step.
        EngineHost.Step();
        Assert.True(go == null);
        Assert.True(button == null);
    }
}
