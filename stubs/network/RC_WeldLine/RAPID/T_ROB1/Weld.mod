MODULE Weld
    PERS dnum dSeams := 0;
    LOCAL PERS num nLimits{2} := [10,20];
    CONST jointtarget jPark := [[0,0,0,0,30,0],[9E9,9E9,9E9,9E9,9E9,9E9]];

    PROC main()
        WeldSeam 1;
    ENDPROC

    PROC WeldSeam(num nSeam)
    ENDPROC
ENDMODULE
