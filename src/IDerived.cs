/// <summary>
/// What a model needs to be to be found, listed and crossed to its user model
/// by CollectableModel and UserCollectableModel.
/// </summary>
public interface IDerived {
}
