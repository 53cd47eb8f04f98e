MODULE Station
    PERS num nParts := 12;
    PERS pos pDrop := [100,200,300];
    CONST num nMax := 50;

    TRAP Stop
    ENDTRAP
ENDMODULE
