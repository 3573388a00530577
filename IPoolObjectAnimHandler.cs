/*
 * Lets a pooled component play enter and leave animations as coroutines.
 */
using System.Collections;

public interface IPoolObjectAnimHandler
{
    public IEnumerator OnEnableCoroutine();
    public IEnumerator OnDisableCoroutine();
}
