// Stand-in for Monocle's scene, entities, components, renderers, colliders and tracker. Adds and
// removals take effect when the lists update at the start of a frame: Added for each new entity,
// then Awake for each, and Removed for each entity taken out.
using System.Collections;

namespace Monocle;

/// <summary>
/// Scenes, entities and components update and draw over copies of their lists taken at each pass.
/// Entity Added and Removed here only set or clear the Scene field, and SceneEnd does nothing,
/// while Monocle's entity passes each of these events on to its components.
/// </summary>
public class Scene {
    public readonly List<Entity> Entities = new();
    public readonly List<Renderer> Renderers = new();
    public readonly Tracker Tracker;
    private readonly List<Entity> adding = new();
    private readonly List<Entity> removing = new();

    public Scene() {
        Tracker = new Tracker(this);
    }

    public void Add(Entity entity) {
        if (!adding.Contains(entity) && !Entities.Contains(entity)) adding.Add(entity);
    }

    public void Remove(Entity entity) {
        if (!removing.Contains(entity)) removing.Add(entity);
    }

    public void Add(Renderer renderer) => Renderers.Add(renderer);

    public void UpdateLists() {
        foreach (Entity entity in removing.ToArray()) {
            if (Entities.Remove(entity)) entity.Removed(this);
        }
        removing.Clear();
        Entity[] added = adding.ToArray();
        adding.Clear();
        Entities.AddRange(added);
        foreach (Entity entity in added) entity.Added(this);
        foreach (Entity entity in added) {
            if (entity.Scene == this) entity.Awake(this);
        }
    }

    /// <summary>One frame: the lists update, then active entities and the renderers.</summary>
    public virtual void Update() {
        UpdateLists();
        foreach (Entity entity in Entities.ToArray()) {
            if (entity.Active && entity.Scene == this) entity.Update();
        }
        foreach (Renderer renderer in Renderers.ToArray()) renderer.Update(this);
    }

    /// <summary>Before-render hooks and renderers first, then visible entities back to front on the screen.</summary>
    public virtual void Render() {
        foreach (Entity entity in Entities.ToArray()) {
            foreach (BeforeRenderHook hook in entity.Components.OfType<BeforeRenderHook>().ToArray()) hook.Callback();
        }
        foreach (Renderer renderer in Renderers.ToArray()) renderer.BeforeRender(this);
        Engine.Graphics.GraphicsDevice.SetRenderTarget(null);
        Draw.SpriteBatch.Begin();
        foreach (Entity entity in Entities.Where(e => e.Visible).OrderByDescending(e => e.Depth).ToArray()) entity.Render();
        Draw.SpriteBatch.End();
        foreach (Renderer renderer in Renderers.ToArray()) renderer.Render(this);
    }

    public virtual void End() {
        foreach (Entity entity in Entities.ToArray()) entity.SceneEnd(this);
    }
}

public abstract class Renderer {
    public virtual void Update(Scene scene) { }
    public virtual void BeforeRender(Scene scene) { }
    public virtual void Render(Scene scene) { }
}

public class Entity : IEnumerable<Component> {
    public Vector2 Position;
    public Scene Scene;
    public readonly ComponentList Components = new();
    public int Tag;
    public int Depth;
    public bool Visible = true;
    public bool Active = true;
    public bool Collidable = true;
    public Collider Collider;

    public Entity() { }

    public Entity(Vector2 position) {
        Position = position;
    }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
    public float Width => Collider?.Width ?? 0f;
    public float Height => Collider?.Height ?? 0f;
    public float Left => X + (Collider?.Position.X ?? 0f);
    public float Top => Y + (Collider?.Position.Y ?? 0f);
    public Vector2 Center => new Vector2(Left + Width / 2f, Top + Height / 2f);

    public virtual void Added(Scene scene) => Scene = scene;
    public virtual void Awake(Scene scene) { }
    public virtual void Removed(Scene scene) => Scene = null;
    public virtual void SceneEnd(Scene scene) { }

    public virtual void Update() {
        foreach (Component component in Components.ToArray()) {
            if (component.Active && component.Entity == this) component.Update();
        }
    }

    public virtual void Render() {
        foreach (Component component in Components.ToArray()) {
            if (component.Visible) component.Render();
        }
    }

    public void Add(Component component) {
        Components.Add(component);
        component.Added(this);
    }

    public void Remove(Component component) {
        if (Components.Remove(component)) component.Removed(this);
    }

    public void RemoveSelf() => Scene?.Remove(this);

    public T SceneAs<T>() where T : Scene => Scene as T;

    public bool CollidePoint(Vector2 point) =>
        Collider != null && point.X >= Left && point.X < Left + Width && point.Y >= Top && point.Y < Top + Height;

    /// <summary>
    /// This check ignores the other entity's Collidable and does not reject an entity tested
    /// against itself, both of which Monocle's check does.
    /// </summary>
    public bool CollideCheck(Entity other) =>
        Collider != null && other.Collider != null && Left < other.Left + other.Width && other.Left < Left + Width
        && Top < other.Top + other.Height && other.Top < Top + Height;

    public IEnumerator<Component> GetEnumerator() => Components.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class ComponentList : List<Component> {
    public void RemoveAll<T>() where T : Component => RemoveAll(c => c is T);
}

public class Component {
    public Entity Entity;
    public bool Active = true;
    public bool Visible = true;

    public Component(bool active = true, bool visible = true) {
        Active = active;
        Visible = visible;
    }

    public virtual void Added(Entity entity) => Entity = entity;
    public virtual void Removed(Entity entity) => Entity = null;
    public virtual void Update() { }
    public virtual void Render() { }
    public void RemoveSelf() => Entity?.Remove(this);
}

public class BeforeRenderHook : Component {
    public readonly Action Callback;

    public BeforeRenderHook(Action callback) : base(false, true) {
        Callback = callback;
    }
}

public class Collider {
    public Vector2 Position;
    public float Width;
    public float Height;
}

public class Hitbox : Collider {
    public Hitbox(float width, float height, float x = 0f, float y = 0f) {
        Width = width;
        Height = height;
        Position = new Vector2(x, y);
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class TrackedAttribute : Attribute {
    public readonly bool Inherited;

    public TrackedAttribute(bool inherited = false) {
        Inherited = inherited;
    }
}

/// <summary>Answers by type over the entities in the scene's list.</summary>
public class Tracker {
    private readonly Scene scene;

    public Tracker(Scene scene) {
        this.scene = scene;
    }

    /// <summary>
    /// Any entity type is found here by scanning the scene's list, marked Tracked or not; Monocle's
    /// tracker answers only for tracked types.
    /// </summary>
    public T GetEntity<T>() where T : Entity => scene.Entities.OfType<T>().FirstOrDefault();

    public List<Entity> GetEntities<T>() where T : Entity => scene.Entities.Where(e => e is T).ToList();

    public T GetNearestEntity<T>(Vector2 nearestTo) where T : Entity =>
        scene.Entities.OfType<T>().OrderBy(e => Vector2.DistanceSquared(e.Position, nearestTo)).FirstOrDefault();
}
