/*
 * Times filling an array, a List<T> and a ListFast<T> with nulls and with Vector2 values, then
 * compares Vector2 arithmetic with plain floats, drawing the millisecond results as text columns.
 * OnEnable and each left click start DoTestBattery, which allocates the shared container fields,
 * forces a collection, waits, runs runTests on fresh containers and runs it again after clearing
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using static Foam;
using System.Text;
using Unity.IL2CPP.CompilerServices;

[Il2CppSetOption (Option.ArrayBoundsChecks, false)]
[Il2CppSetOption(Option.NullChecks, false)]
public class Test_ListPerformance : MonoBehaviour 
{
    // List<class>
    List<Vertex> class_list;
    ListFast<Vertex> class_fast;
    Vertex[] class_array;
    // List<struct>
    List<Vector2> struct_list;
    ListFast<Vector2> struct_fast;
    Vector2[] struct_array;

    Vector3 pos;

    public int iterations = 10000;

    bool labelsNotWritten;

	void OnEnable()
	{
	    DebugUtils.ClearText();
	    labelsNotWritten = true;
	    // Text sits at mid screen height, with labels at x 80, the first result column at 160 and
	    // each later column 50 further right.
	    pos = new Vector3 (0, Screen.height * 0.5f, 0);
	    StartCoroutine( DoTestBattery() );
	}

	void Update()
	{
	    if ( Input.GetMouseButtonDown( 0 ) )
	    {
	        StartCoroutine( DoTestBattery() );
	    }
	}

	IEnumerator DoTestBattery()
	{
	    yield return null;

	    // write labels just once to the debug
	    if ( labelsNotWritten )
	    {
	        pos.x += 80;
	        DebugUtils.DrawText( pos, "ARRAY class\nList<> class\nFast<> class\nARRAY struct\nList<> struct\nFast<> struct\nVector2 math\n2 float math\n", Color.yellow );
	        pos.x += 80;

	        labelsNotWritten = false;
	    }

	    // test for list with empty data
	    class_list = new List<Vertex>();
	    class_fast = new ListFast<Vertex>();
	    // Both arrays are sized to iterations here, while runTests loops to the current value, so
	    // iterations must not grow before both runs finish.
	    class_array = new Vertex[ iterations ];

	    struct_list = new List<Vector2>();
	    struct_fast = new ListFast<Vector2>();
	    struct_array = new Vector2[ iterations ];

	    // Collecting before the pause lets garbage from earlier allocations be reclaimed before
	    // the timed loops rather than during them.
	    System.GC.Collect();

	    yield return new WaitForSeconds( 5 );
	    runTests("empty");

	    // List<T>.Clear resets the count but keeps the grown capacity, so the second run adds into
	    // lists that no longer resize; the arrays are just overwritten.
	    class_list.Clear();
	    class_fast.Clear();

	    struct_list.Clear();
	    struct_fast.Clear();

	    System.GC.Collect();

	    yield return new WaitForSeconds( 5 );
	    // test again for list with data
	    runTests("full");
	}

	void runTests(string conditions)
	{
	    Stopwatch time;
	    StringBuilder sb = new StringBuilder( 256 );

	    time = Stopwatch.StartNew();
	    for ( int i = 0; i < iterations; ++i )
	    {
	        class_array[ i ] = null;
	    }
	    // ElapsedMilliseconds is a whole number, so a loop under one millisecond shows 0; rows
	    // follow the label order.
	    sb.AppendLine( time.ElapsedMilliseconds.ToString() );

	    time = Stopwatch.StartNew();
	    for (int i = 0; i < iterations; ++i)
	    {
	        class_list.Add( null );
	    }
	    sb.AppendLine( time.ElapsedMilliseconds.ToString() );

	    time = Stopwatch.StartNew();
	    for (int i = 0; i < iterations; ++i)
	    {
	        class_fast.Add( null );
	    }
	    sb.AppendLine( time.ElapsedMilliseconds.ToString() );


	    time = Stopwatch.StartNew();
	    for ( int i = 0; i < iterations; ++i )
	    {
	        struct_array[ i ] = new Vector2( (float)i, 0 );
	    }
	    sb.AppendLine( time.ElapsedMilliseconds.ToString() );

	    time = Stopwatch.StartNew();
	    for ( int i = 0; i < iterations; ++i )
	    {
	        struct_list.Add( new Vector2( (float)i, 0 ) );
	    }
	    sb.AppendLine( time.ElapsedMilliseconds.ToString() );

	    time = Stopwatch.StartNew();
	    for ( int i = 0; i < iterations; ++i )
	    {
	        struct_fast.Add( new Vector2( (float)i, 0 ) );
	    }
	    sb.AppendLine( time.ElapsedMilliseconds.ToString() );

	    time = Stopwatch.StartNew();
	    // The last two timings run the same recurrence, x = (x + 0.1) * 0.1 and y = (y + 0.3) *
	    // 0.3, once through Vector2 operators and once on floats.
	    Vector2 vec2 = new Vector2( 0.1f, 0.3f );
	    Vector2 vect = Vector2.zero;
	    for ( int i = 0; i < iterations; ++i )
	    {
	        vect = Vector2.Scale( vect + vec2, vec2);
	    }
	    sb.AppendLine(time.ElapsedMilliseconds.ToString());

	    time = Stopwatch.StartNew();
	    float v1 = 0.1f;
	    float v2 = 0.3f;
	    float x = 0;
	    float y = 0;
	    for ( int i = 0; i < iterations; ++i )
	    {
	        x = (x + v1) * v1;
	        y = (y + v2) * v2;
	    }
	    sb.AppendLine(time.ElapsedMilliseconds.ToString());
	    sb.Append( conditions );

	    DebugUtils.DrawText( pos, sb.ToString(), Color.white );

	    pos.x += 50;
	}

}
